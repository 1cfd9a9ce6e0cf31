using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Linq;

namespace IxdaLia.Pure.Utils.Datas
{
    public class FileBufferRecorder : BufferRecorderBase
    {
        DateTime _currentDate;
        private readonly EnumFileExtension _enumFileExtension;
        private readonly string _baseDir;

        public FileBufferRecorder(string name, string baseDir = null,
            EnumFileExtension enumFileExtension = EnumFileExtension.Csv,
            System.Text.Encoding encoding = null)
            : base(name, encoding)
        {
            // Marks the day of the current file; entries dated later close it and open a new one.
            _currentDate = DateTime.Today;
            _baseDir = baseDir;
            _enumFileExtension = enumFileExtension;
        }

        private string Separator => _enumFileExtension == EnumFileExtension.Log ? "\t" : ",";

        #region 实现继承

        protected override IFlushWriter CreateWriter(DataEntry entry)
        {
            // The file name uses the entry's date, so a day's entries stay in that day's file. The
            // header row of property names is written only into a new (empty) file, not when
            // appending to an existing one.
            var writer = new ObjectFileWriter(_name, entry.Time, _enumFileExtension, _baseDir, true, _encoding);
            if (writer.BaseStream.Length == 0) writer.Write(ToColumnName(entry.Data));
            return writer;
        }

        protected override IFlushWriter EnsureWriter(DataEntry entry)
        {
            var currentWriteDate = entry.Time.Date;

            // Entries from a different day dispose the current file, so the base method then opens
            // one for the new date.
            if (currentWriteDate != _currentDate)
            {
                _flushWriter?.Dispose();
                _flushWriter = null;

                _currentDate = currentWriteDate;
            }

            return base.EnsureWriter(entry);
        }

        /// <summary>
        /// Each row is the entry time followed by the public property values in reflection order,
        /// which must match the header from ToColumnName.
        /// </summary>
        protected override string FormatEntry(DataEntry entry)
            => $"{entry.Time:yyyy-MM-dd HH:mm:ss.fff}{Separator}{string.Join(Separator, entry.Data.GetType().GetProperties().Select(p => ToField(p.GetValue(entry.Data))))}{AppStatics.NewLineChars}";

        /// <summary>
        /// As RFC 4180: a value holding the separator, a quote or a line break is wrapped in quotes
        /// with its quotes doubled, so it stays one field of one row.
        /// </summary>
        private string ToField(object value)
        {
            var text = value?.ToString() ?? string.Empty;
            return text.IndexOfAny(new[] { Separator[0], '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Columns are built from the first entry's type, so later entries of another type will not
        /// line up with the header.
        /// </summary>
        private string ToColumnName(object data) => "Time" + Separator + string.Join(Separator, data.GetType().GetProperties().Select(p => p.Name)) + AppStatics.NewLineChars;


        #endregion
    }
}
