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
                for (var run = 0; run < 2; run++)
                {
                    var recorder = new FileBufferRecorder("data", dir, ext, Encoding.Unicode);
                    for (var i = 0; i < 1200; i++) recorder.Write(new { Id = i, Name = "n" + i });
                    recorder.Write(null!).Dispose();
                    recorder.Write(new { Id = -1, Name = "late" });
                }
                var file = Path.Combine(dir, "Data", DateTime.Today.ToString("yyyyMM"), $"data_{DateTime.Today:yyyyMMdd}.{ext.ToString().ToLower()}");
                Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(file).Take(2));
                var lines = File.ReadAllLines(file, Encoding.Unicode);
                Assert.Equal($"Time{sep}Id{sep}Name", lines[0]);
                Assert.Equal(2401, lines.Length);
                Assert.EndsWith($"{sep}1199{sep}n1199", lines[^1]);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
