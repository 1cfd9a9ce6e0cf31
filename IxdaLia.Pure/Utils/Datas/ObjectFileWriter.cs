/*
 * Opens a StreamWriter on a per-day data file, building the path statically before the base stream
 * exists and creating the month folder on the way.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.IO;
using System.Text;

namespace IxdaLia.Pure.Utils.Datas
{


    internal class ObjectFileWriter : StreamWriter, IFlushWriter
    {
        /// <summary>
        /// With append set to true, entries are added to an existing day file instead of truncating
        /// it. A null encoding falls back to UTF-8.
        /// </summary>
        public ObjectFileWriter(string logName, DateTime date, EnumFileExtension enumFileExtension, string baseDir = null, bool append = true, Encoding encoding = null)
            : base(GetLogFilePath(logName, date, enumFileExtension, baseDir), append, encoding ?? Encoding.UTF8)
        {

        }

        private static string GetLogFilePath(string logName, DateTime date, EnumFileExtension enumFileExtension, string baseDir)
        {
            // The path is the base folder, then Data, then a yyyyMM folder, then the file name.
            // The name is logName, an underscore, the yyyyMMdd date, and the lower-cased enum name
            // as the extension, so Csv gives ".csv".
            string baseDirectory = baseDir.IsValidPath() ? baseDir : AppStatics.ExeDirectory;
            string logDir = Path.Combine(baseDirectory, "Data", date.ToString("yyyyMM"));
            FileExtensions.TryCreateDir(logDir);
            return Path.Combine(logDir, $"{logName}_{date:yyyyMMdd}.{enumFileExtension.ToString().ToLower()}");
        }

    }
}
