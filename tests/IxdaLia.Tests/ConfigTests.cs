/*
 * Tests the JSON and YAML config managers against real files. Each case writes a uniquely named
 * file next to the executable, points a small subclass at it through ConfigFile, and deletes it
 * afterwards. Reads are expected to look only under the business node and to fall back to the
 * given default. Writes stay in memory until Dispose, which raises PreSetConfig, SetConfig and
 * PostSetConfig in that order and saves the file. A second manager opened on the same file then
 * checks what was kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxdaLia.Atom.Utils.Configs;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Exceptions;
using Xunit;

namespace IxdaLia.Tests
{
    public class ConfigTests
    {
        class RoJson(string file) : ReadOnlyJsonConfigManager { public override string ConfigFile { get; } = file; }
        class RoYaml(string file) : ReadOnlyYamlConfigManager { public override string ConfigFile => file; }
        /// <summary>
        /// Writable managers get an empty DisposeWhenAppExit; each test disposes its managers
        /// itself through using, which is where saving is checked.
        /// </summary>
        class Json(string file) : JsonConfigManagerBase
        {
            public override string ConfigFile => file;
            protected override void DisposeWhenAppExit() { }
        }
        class Yaml(string file) : YamlConfigManagerBase
        {
            public override string ConfigFile => file;
            protected override void DisposeWhenAppExit() { }
        }

        static IConfigManager Open(bool json, string file) => json ? new Json(file) : new Yaml(file);

        /// <summary>Writes content to a file of its own in the executable's folder, runs body, deletes it.</summary>
        static async Task WithFile(string ext, string content, Func<string, Task> body)
        {
            // The N format gives 32 hex digits without hyphens, so parallel theory cases and
            // earlier runs do not share a file.
            var file = $"cfg-{Guid.NewGuid():N}.{ext}";
            // Only the file name is handed to the managers, while the file is written under
            // AppStatics.ExeDirectory; the test expects the managers to resolve it there too, as
            // the reread at the end of the write test does.
            var path = Path.Combine(AppStatics.ExeDirectory, file);
            File.WriteAllText(path, content);
            // The finally block deletes the file even when an assertion inside body fails.
            try { await body(file); }
            finally { File.Delete(path); }
        }

        /// <summary>
        /// The JSON case stores Port as the string "8080" and the YAML case as a number; both must
        /// read back as the int 8080, so the reader converts to the default's type.
        /// </summary>
        [Theory]
        [InlineData("json", "{\"BusinessConfig\":{\"HasConfig\":true,\"Port\":\"8080\",\"A\":{\"B\":\"x\"},\"S\":\"v\"},\"Top\":\"t\"}")]
        [InlineData("yml", "BusinessConfig:\n  HasConfig: true\n  Port: 8080\n  A:\n    B: x\n  S: v\nTop: t\n")]
        public Task ReadOnly_ReadsUnderBaseNodes_DefaultWhenMissing(string ext, string content) => WithFile(ext, content, file =>
        {
            using IReadOnlyConfigManager c = ext == "json" ? new RoJson(file) : new RoYaml(file);
            Assert.True(c.IsTrue("HasConfig"));
            // An absent key makes IsTrue answer false rather than throw.
            Assert.False(c.IsTrue(new[] { "Nope" }));
            Assert.Equal(8080, c.ReadConfigNode(new[] { "Port" }, 0));
            Assert.Equal("x", c.ReadConfigNode(new[] { "A", "B" }, "d"));
            Assert.Equal("d", c.ReadConfigNode(new[] { "Top" }, "d"));       // outside BaseNodes
            Assert.Equal("d", c.ReadConfigNode(new[] { "Z", "B" }, "d"));    // missing parent
            Assert.Equal("d", c.ReadConfigNode(new[] { "S", "B" }, "d"));    // scalar parent
            return Task.CompletedTask;
        });

        [Theory]
        [InlineData("json", "{\"Top\":\"t\",\"BusinessConfig\":{\"S\":\"v\"}}")]
        [InlineData("yml", "Top: t\nBusinessConfig:\n  S: v\n")]
        public Task Writable_WriteRemoveAndSaveOnDispose(string ext, string content) => WithFile(ext, content, async file =>
        {
            var json = ext == "json";
            var order = new List<string>();
            using (var c = Open(json, file))
            {
                c.WriteConfigNode("a", "A");
                c.WriteConfigNode("b", "B");
                // One call creates the missing parent P with its child Q; the next call adds R
                // under the same P.
                await c.WriteConfigNodeAsync(1, new[] { "P", "Q" });
                c.WriteConfigNode(2, new[] { "P", "R" });
                c.WriteConfigNode(3, new[] { "S", "T" });                    // scalar parent becomes a node
                c.Remove(new[] { "A" });
                await c.RemoveAsync(new[] { "P", "Q" });
                c.Remove(new[] { "X", "Y" });                                // missing path: nothing happens
                Assert.Equal("d", c.ReadConfigNode(new[] { "A" }, "d"));
                Assert.Equal("b", c.ReadConfigNode(new[] { "B" }, "d"));
                // A path of six segments is rejected with AssertionException, so writes have a
                // depth limit below six.
                Assert.Throws<AssertionException>(() => c.WriteConfigNode(1, new[] { "1", "2", "3", "4", "5", "6" }));
                // The handlers are attached just before the using block ends, so they see only the
                // save done by Dispose; the value written inside SetConfig is saved too, as the
                // reopened manager shows.
                c.PreSetConfig += _ => order.Add("pre");
                c.SetConfig += m => { order.Add("set"); m.WriteConfigNode(true, "Saved"); };
                c.PostSetConfig += _ => order.Add("post");
            }
            Assert.Equal(new[] { "pre", "set", "post" }, order);
            using (var c = Open(json, file))
            {
                Assert.True(c.IsTrue("Saved"));
                Assert.Equal("b", c.ReadConfigNode(new[] { "B" }, "d"));
                // Removing P/Q dropped only that leaf: Q reads back as the default 0 while its
                // sibling R keeps 2.
                Assert.Equal(0, c.ReadConfigNode(new[] { "P", "Q" }, 0));
                Assert.Equal(2, c.ReadConfigNode(new[] { "P", "R" }, 0));
                Assert.Equal(3, c.ReadConfigNode(new[] { "S", "T" }, 0));
                // CleanAllAsync empties the business node; afterwards the file text still holds
                // the root-level Top but not Saved.
                await c.CleanAllAsync();
                Assert.Equal("d", c.ReadConfigNode(new[] { "B" }, "d"));
            }
            var text = File.ReadAllText(Path.Combine(AppStatics.ExeDirectory, file));
            Assert.Contains("Top", text);
            Assert.DoesNotContain("Saved", text);
        });
    }
}
