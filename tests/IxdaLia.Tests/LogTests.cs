/*
 * Tests the file loggers. The immediate logger writes each entry as it is logged, and the buffered
 * logger queues entries for a writer thread. Files go under the root folder, then the logger name,
 * then a yyyyMMdd day folder, with one file per level named name_Level.log. Each test uses a fresh
 * temp root, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using IxdaLia.Pure.Utils.Logs;
using Xunit;

namespace IxdaLia.Tests
{
    public class LogTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        // The logger keeps its files open, so they are read with write sharing.
        private static string Read(string path)
        {
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }

        [Fact]
        public void ImmediateLoggerWritesEachLevelAtOnceIntoTheDayFolder()
        {
            using var logger = new FileImmediateLogger("app", _dir);
            // The logging calls return the logger, so they chain, and Log with an explicit level
            // lands in the same file as Warning.
            logger.Info("i1").Warning("w1").Debug("d1").Error("e1").Log("w2", EnumLogLevel.Warning);
            logger.Error(new InvalidOperationException("boom"), "e2");

            // For example, logger app under _dir writes Info entries to
            // _dir/app/<yyyyMMdd>/app_Info.log.
            string day = Path.Combine(_dir, "app", DateTime.Today.ToString("yyyyMMdd"));
            Assert.Equal(Path.Combine(day, "app_Info.log"), logger.GetFilePath(EnumLogLevel.Info));
            Assert.Contains("Info i1", Read(logger.GetFilePath(EnumLogLevel.Info)));
            Assert.Contains("Debug d1", Read(Path.Combine(day, "app_Debug.log")));
            // Both warning lines, one from Warning and one from Log, are in the same file.
            Assert.Equal(2, Read(logger.GetFilePath(EnumLogLevel.Warning)).Split('\n').Count(l => l.Contains("Warning w")));
            string errors = Read(logger.GetFilePath(EnumLogLevel.Error));
            Assert.Contains("Error e1", errors);
            // An exception entry puts the message first, then on the next line Exception: followed
            // by the exception type name.
            Assert.Contains("e2" + Environment.NewLine + "Exception: InvalidOperationException", errors);
        }

        [Fact]
        public void ImmediateLoggerTakesConcurrentFirstLinesOfALevel()
        {
            // Eight threads log the first line of a level at once, so they meet where its file is opened.
            for (int run = 0; run < 20; run++)
            {
                // Each of the twenty runs uses a new logger name, so every run starts with no file
                // open for the level.
                using var logger = new FileImmediateLogger("par" + run, _dir);
                using var start = new Barrier(8);
                // LongRunning gives each task its own thread, so all eight can wait at the barrier
                // at the same time and are released together.
                Task.WaitAll(Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() => { start.SignalAndWait(); logger.Info("line" + i); }, TaskCreationOptions.LongRunning)).ToArray());
                // All eight lines must be in the file, with none lost while the threads race to
                // open it.
                Assert.Equal(8, Read(logger.GetFilePath(EnumLogLevel.Info)).Split('\n').Count(l => l.Contains("Info line")));
            }
        }

        [Fact]
        public void MinLogLevelDropsLowerLevels()
        {
            using var logger = new FileImmediateLogger("min", _dir);
            // With Warning as the minimum, Debug and Info are dropped and no file is created for
            // them, while Error still passes.
            logger.MinLogLevel = EnumLogLevel.Warning;
            logger.Debug("d").Info("i").Error("e");
            Assert.False(File.Exists(logger.GetFilePath(EnumLogLevel.Debug)));
            Assert.False(File.Exists(logger.GetFilePath(EnumLogLevel.Info)));
            Assert.Contains("Error e", Read(logger.GetFilePath(EnumLogLevel.Error)));
        }

        [Fact]
        public void BufferedLoggerFlushWritesEveryQueuedLine()
        {
            using var logger = new FileBufferedLogger("buf", _dir);
            for (int i = 0; i < 50; i++) logger.Info("line" + i);
            // Flush is expected to write every queued line before it returns, each line ending in
            // a newline.
            logger.Flush();
            string text = Read(logger.GetFilePath(EnumLogLevel.Info));
            Assert.All(Enumerable.Range(0, 50), i => Assert.Contains("line" + i + Environment.NewLine, text));
        }

        [Fact]
        public void BufferedLoggerDisposeWritesEveryQueuedLine()
        {
            // One entry a batch keeps the writer thread far behind: 300 passes of 50 ms each.
            var logger = new FileBufferedLogger("disp", _dir, maxBatchCount: 1);
            for (int i = 0; i < 300; i++) logger.Error("line" + i);
            string path = logger.GetFilePath(EnumLogLevel.Error);
            logger.Dispose();
            // Dispose must write the whole queue, all 300 lines, before it returns, even though
            // the writer has finished only a few batches by then.
            Assert.Equal(300, File.ReadAllLines(path).Length);
        }
    }
}
