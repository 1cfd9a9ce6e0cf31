/*
 * Tests a set of standalone utilities: the event manager, sequential GUID ordering per database,
 * the XML serializer, the setting manager, StopWatcher, DiskInfo and ZipHelper. The tests share no
 * state except CustomEventManager.Current, whose events keep the handlers added here. Tests that
 * touch files work under a unique temp folder removed in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.Events;
using IxdaLia.Pure.Utils.Files;
using IxdaLia.Pure.Utils.IdGenerators;
using IxdaLia.Pure.Utils.Serialize;
using Xunit;

namespace IxdaLia.Tests
{
    public class UtilsTests
    {
        public class PingEvent : EventBase { }
        public class DataEvent : EventBase<int> { }
        public class Item { public string Name { get; set; } = ""; public int Count { get; set; } }
        /// <summary>
        /// Records each progress report in order, and because it is a List it can be indexed and
        /// skipped in assertions.
        /// </summary>
        private class Collect : List<double>, IProgress<double> { public void Report(double value) => Add(value); }

        [Fact]
        public void EventManagerGivesOneEventPerTypeAndInvokeReachesEverySubscriber()
        {
            var ping = CustomEventManager.Current.GetEvent<PingEvent>();
            Assert.Same(ping, CustomEventManager.Current.GetEvent<PingEvent>());
            int calls = 0, sum = 0;
            ping.Execute += () => calls++;
            ping.Execute += () => calls += 10;
            ping.Invoke();
            // Both handlers ran: 1 + 10 = 11.
            Assert.Equal(11, calls);
            var data = CustomEventManager.Current.GetEvent<DataEvent>();
            data.ExecuteWith += x => sum += x;
            data.ExecuteWith += x => sum += 2 * x;
            data.Invoke(3);
            // 3 + 2 × 3 = 9.
            Assert.Equal(9, sum);

            var own = new CustomEventManager();
            var owned = own.GetEvent<PingEvent>();
            own.GetEvent<DataEvent>();
            own.GetEvent<PingEvent>();
            // Three GetEvent calls on two types give Count 2, and this manager's events are
            // distinct from Current's.
            Assert.Equal(2, own.Count);
            Assert.NotSame(ping, owned);
            owned.Execute += () => calls++;
            own.Dispose();
            owned.Invoke();
            Assert.True(owned.IsDisposed);
            // The handler added to owned did not run after its manager was disposed, so calls
            // stays 11.
            Assert.Equal(11, calls);
        }

        [Theory]
        [InlineData(SequentialGuidType.MysqlOrPostgresql)]
        [InlineData(SequentialGuidType.Oracle)]
        [InlineData(SequentialGuidType.SqlServer)]
        public void SequentialGuidsSortInCreationOrderAsTheDatabaseCompares(SequentialGuidType type)
        {
            Comparison<Guid> compare = type switch
            {
                // uuid / CHAR(36): the text form; RAW(16): the bytes; uniqueidentifier: SQL Server's own order.
                SequentialGuidType.MysqlOrPostgresql => (a, b) => string.CompareOrdinal(a.ToString(), b.ToString()),
                SequentialGuidType.Oracle => (a, b) => a.ToByteArray().AsSpan().SequenceCompareTo(b.ToByteArray()),
                _ => (a, b) => new SqlGuid(a).CompareTo(new SqlGuid(b)),
            };
            IIdGenerator<Guid> generator = new IdGeneratorSequentialGuid(type);
            var ids = new List<Guid>();
            // Spread over more than 256 ms, so the lowest timestamp byte wraps at least once.
            for (int i = 0; i < 12; i++)
            {
                ids.Add(generator.CreateId());
                // Twelve 25 ms sleeps span about 300 ms.
                Thread.Sleep(25);
            }
            for (int i = 1; i < ids.Count; i++)
            {
                // Each id must sort strictly after the one made before it.
                Assert.True(compare(ids[i - 1], ids[i]) < 0, $"{ids[i - 1]} !< {ids[i]}");
            }
        }

        [Fact]
        public void XmlSerializerWritesIndentedDeclarationAndReadsItBack()
        {
            using var serializer = new DefaultXmlSerializer();
            // A non-ASCII name checks that the text survives the declared utf-8 encoding.
            string xml = serializer.Serialize(new Item { Name = "名字", Count = 2 });
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml, StringComparison.Ordinal);
            Assert.Contains("  <Name>名字</Name>", xml);
            // No namespace declarations are expected on the root.
            Assert.DoesNotContain("xmlns", xml);
            var back = serializer.Deserialize<Item>(xml);
            Assert.Equal(("名字", 2), (back.Name, back.Count));
            Assert.Throws<ArgumentNullException>(() => serializer.Serialize<Item>(null!));
            Assert.Throws<ArgumentNullException>(() => serializer.Deserialize<Item>(null!));
            // A wrong root element surfaces as a SerializationException wrapping an
            // InvalidOperationException.
            Assert.IsType<InvalidOperationException>(Assert.Throws<SerializationException>(() => serializer.Deserialize<Item>("<Other/>")).InnerException);
        }

        [Fact]
        public void SettingManagerAddsUpdatesAndTriesToAdd()
        {
            ISettingManager settings = new SettingManager();
            settings.AddOrUpdate("k", "a");
            // The factory overload replaces the existing value.
            settings.AddOrUpdate("k", () => "b");
            Assert.Equal("b", settings["k"]);
            int calls = 0;
            Assert.False(settings.TryAdd("k", () => { calls++; return "c"; }));
            Assert.True(settings.TryAdd("n", () => { calls++; return "c"; }));
            // calls is 1 because TryAdd on the existing k returned false without running its
            // factory, and k still reads b.
            Assert.Equal((1, "b", "c"), (calls, settings["k"], settings["n"]));
            Assert.Throws<ArgumentNullException>(() => settings.AddOrUpdate(null!, "x"));
            Assert.Throws<ArgumentNullException>(() => settings.AddOrUpdate("x", (string)null!));
            Assert.Throws<ArgumentNullException>(() => settings.TryAdd("x", null!));
            settings.Dispose();
            // Disposing empties the settings.
            Assert.Empty(settings);
        }

        [Fact]
        public void StopWatcherReportsElapsedTimeOnStopAndDispose()
        {
            var reports = new List<(string Message, TimeSpan Time)>();
            var watcher = new StopWatcher("job", (m, t) => reports.Add((m, t)));
            Thread.Sleep(30);
            watcher.Stop();
            Assert.Equal("job", reports[0].Message);
            // The bound sits below the 30 ms slept.
            Assert.True(reports[0].Time >= TimeSpan.FromMilliseconds(25));
            Assert.Equal(watcher.TotalTime, reports[0].Time);
            watcher.Reset();
            watcher.Dispose();
            watcher.Dispose();
            Assert.Equal(2, reports.Count);
            // Reset then Dispose reports a second, shorter time; the repeated Dispose reports
            // nothing more.
            Assert.True(reports[1].Time < reports[0].Time);
            Assert.Throws<ObjectDisposedException>(watcher.Stop);
            Assert.Throws<ArgumentNullException>(() => new StopWatcher("job", null!));
        }

        [Fact]
        public void DiskInfoIsASnapshotOfTheDrive()
        {
            // The drive holding the temp folder is expected to be ready.
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetTempPath())!);
            var info = new DiskInfo(drive);
            Assert.Equal((drive.Name, drive.DriveFormat, true), (info.Name, info.DriveFormat, info.IsReady));
            // Bytes become GB by dividing by 1024 three times, rounded to one place:
            // 512,110,190,592 bytes give 476.94, shown as 476.9.
            Assert.Equal(Math.Round(drive.TotalSize / 1024.0 / 1024 / 1024, 1), info.TotalSize);
            Assert.Contains($"TotalSize={info.TotalSize}GB", info.ToString());
            Assert.Throws<ArgumentNullException>(() => new DiskInfo(null!));
        }

        [Fact]
        public async Task ZipHelperZipsAFolderWithAndWithoutProgress()
        {
            string root = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N")), src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), new string('a', 30));
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), new string('b', 90));
            try
            {
                string plain = Path.Combine(root, "out", "plain.zip"), withProgress = Path.Combine(root, "out", "progress.zip");
                ZipHelper.CreateZipFromDirectory(src, plain);
                // Zipping again to an existing archive path succeeds, and the entry check below
                // finds each file once.
                ZipHelper.CreateZipFromDirectory(src, plain);
                var progress = new Collect();
                // The source carries a trailing separator, yet entry names must still come out
                // relative, as a.txt and sub/b.txt.
                await ZipHelper.CreateZipWithProgressAsync(src + Path.DirectorySeparatorChar, withProgress, progress);
                // The files are 30 and 90 bytes, 120 in all. Progress after the first file is 25
                // or 75 percent depending on which is zipped first, then 100.
                Assert.Contains(progress[0], new[] { 25.0, 75.0 });
                Assert.Equal(new[] { 100.0 }, progress.Skip(1));
                foreach (string zip in new[] { plain, withProgress })
                {
                    using var archive = ZipFile.OpenRead(zip);
                    // Backslashes are normalized and names sorted, so the check holds whatever
                    // separator or order the archive uses.
                    Assert.Equal(new[] { "a.txt", "sub/b.txt" }, archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
                    using var reader = new StreamReader(archive.GetEntry("a.txt")!.Open());
                    Assert.Equal(new string('a', 30), reader.ReadToEnd());
                }
                string missing = Path.Combine(root, "missing");
                // A missing source folder raises DirectoryNotFoundException on both the plain and
                // the progress path.
                Assert.Throws<DirectoryNotFoundException>(() => ZipHelper.CreateZipFromDirectory(missing, plain));
                await Assert.ThrowsAsync<DirectoryNotFoundException>(() => ZipHelper.CreateZipWithProgressAsync(missing, plain));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
