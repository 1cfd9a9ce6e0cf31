/*
 * Tests FileBufferRecorder writing buffered objects as separated text rows into one file per day
 * under dir/Data/yyyyMM/name_yyyyMMdd.ext. The extension picks the separator: comma for Csv, tab
 * for Log. The header is written once per file, even across recorders. DayRecorder overrides each
 * entry's date and the batch size to drive the midnight case and the failing-getter case. Every
 * test works in a fresh temp directory that it deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.Datas;
using Xunit;

namespace IxdaLia.Tests
{
    public class RecorderTests
    {
        [Theory]
        [InlineData(EnumFileExtension.Csv, ",")]
        [InlineData(EnumFileExtension.Log, "\t")]
        public void FileBufferRecorder_DisposeWritesAllRows_OneHeader_GivenEncoding(EnumFileExtension ext, string sep)
        {
            var dir = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"));
            try
            {
                // Two recorders write the same day's file. One header plus 2 × 1200 rows gives
                // 2401 lines, so neither the null write nor the write after Dispose adds a row.
                for (var run = 0; run < 2; run++)
                {
                    var recorder = new FileBufferRecorder("data", dir, ext, Encoding.Unicode);
                    for (var i = 0; i < 1200; i++) recorder.Write(new { Id = i, Name = "n" + i });
                    recorder.Write(null!).Dispose();
                    recorder.Write(new { Id = -1, Name = "late" });
                }
                var file = Path.Combine(dir, "Data", DateTime.Today.ToString("yyyyMM"), $"data_{DateTime.Today:yyyyMMdd}.{ext.ToString().ToLower()}");
                // Encoding.Unicode is UTF-16 little-endian, whose preamble is two bytes.
                Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(file).Take(2));
                var lines = File.ReadAllLines(file, Encoding.Unicode);
                Assert.Equal($"Time{sep}Id{sep}Name", lines[0]);
                Assert.Equal(2401, lines.Length);
                // The final row holds Id 1199 from the second run, after its Time column.
                Assert.EndsWith($"{sep}1199{sep}n1199", lines[^1]);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Theory]
        [InlineData(EnumFileExtension.Csv, ",")]
        [InlineData(EnumFileExtension.Log, "\t")]
        public void FileBufferRecorder_QuotesValuesWithSeparatorQuoteOrLineBreak(EnumFileExtension ext, string sep)
        {
            var dir = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"));
            try
            {
                // The value holds the separator, quotes and a newline. It must come out wrapped in
                // quotes, with each quote doubled and the newline kept inside; the row itself ends
                // in Environment.NewLine.
                new FileBufferRecorder("q", dir, ext).Write(new { Id = 1, Name = $"a{sep}\"b\"\nc" }).Dispose();
                var text = File.ReadAllText(Path.Combine(dir, "Data", DateTime.Today.ToString("yyyyMM"), $"q_{DateTime.Today:yyyyMMdd}.{ext.ToString().ToLower()}"));
                Assert.EndsWith($"{sep}1{sep}\"a{sep}\"\"b\"\"\nc\"{Environment.NewLine}", text);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void FileBufferRecorder_BatchAcrossMidnightAndThrowingGetter()
        {
            var dir = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"));
            string PathOf(DateTime day) => Path.Combine(dir, "Data", day.ToString("yyyyMM"), $"t_{day:yyyyMMdd}.csv");
            var today = DateTime.Today;
            try
            {
                // One batch holding entries from either side of midnight: each lands in its own day's file.
                new DayRecorder(dir).Write(new Row(today.AddDays(-1), "old")).Write(new Row(today, "new")).Dispose();
                Assert.EndsWith(",old", File.ReadAllLines(PathOf(today.AddDays(-1))).Single(l => !l.StartsWith("Time")));
                Assert.EndsWith(",new", File.ReadAllLines(PathOf(today)).Single(l => !l.StartsWith("Time")));

                // A getter that throws fails its batch only; later batches are written once each.
                new DayRecorder(dir, 1).Write(new Row(today, "a")).Write(new Bad()).Write(new Row(today, "b")).Dispose();
                // Skip(1) drops the header. The rows are new from the first block, then a and b
                // once each, with no row for Bad.
                Assert.Equal(new[] { "new", "a", "b" }, File.ReadAllLines(PathOf(today)).Skip(1).Select(l => l.Split(',')[^1]));
            }
            finally { Directory.Delete(dir, true); }
        }

        private record Row(DateTime Day, string Name);

        private class Bad
        {
            public string Name => throw new InvalidOperationException();
        }

        /// <summary>
        /// Dates each entry by the Day of its row, standing in for entries written either side of midnight.
        /// </summary>
        private class DayRecorder(string dir, int batch = 1000) : FileBufferRecorder("t", dir)
        {
            /// <summary>
            /// The batch size comes from the primary constructor and is 1000 unless given; a size
            /// of 1 puts every entry in its own batch.
            /// </summary>
            public override int MaxBatchCount => batch;

            /// <summary>
            /// Rebuilding the entry with row.Day makes the writer chosen for that day's file.
            /// Entries holding anything else keep their own time.
            /// </summary>
            protected override IFlushWriter EnsureWriter(DataEntry entry) =>
                base.EnsureWriter(entry.Data is Row row ? new DataEntry(row.Day, row) : entry);
        }
    }
}
