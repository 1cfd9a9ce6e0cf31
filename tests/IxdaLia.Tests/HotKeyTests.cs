/*
 * Drives the global hot key manager, its groups and their keys through registration, conflict
 * refusal, submit, go back, reset, disposal and config file persistence. Each test uses its own
 * window handle. Groups are registered by name on the manager and keys by name inside a group, and
 * both raise collection events. Edits to a key stay pending until Submit, which returns what
 * failed. The config file manager reads a group's keys from a JSON section and writes them back to
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using IxdaLia.Atom.Utils.Configs;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.HotKey.Global;
using Xunit;
using static IxdaLia.Pure.Contracts.CustomModifierKeys;

namespace IxdaLia.Tests
{
    // One class: the user32 stand-in refuses a combination across windows, so these run one at a time.
    public class HotKeyTests
    {
        /// <summary>
        /// JSON config whose file name carries a fresh GUID, so each run gets its own file; the
        /// app-exit hook does nothing, and the test disposes the config itself before reading the
        /// file.
        /// </summary>
        sealed class HotKeyConfig : JsonConfigManagerBase
        {
            public static readonly string Name = $"hotkeys-{Guid.NewGuid():N}.json";
            public override string ConfigFile => Name;
            protected override void DisposeWhenAppExit() { }
        }

        [Fact]
        public void Manager_RegistersRefusesConflictSubmitsAndDisposes()
        {
            using var manager = new GlobalHotKeyManager(new IntPtr(1));
            var events = new List<NotifyCollectionChangedAction>();
            manager.CollectionChanged += (_, e) => events.Add(e.Action);
            Assert.True(manager.TryRegister("g"));
            var group = manager["g"];
            group.CollectionChanged += (_, e) => events.Add(e.Action);
            Assert.True(group.TryRegister("open", CustomKeys.O, Control, true));
            // Same key and modifiers as open, so registration is refused, yet the key is still
            // added to the group (group.Last() finds it) and is marked not usable.
            Assert.False(group.TryRegister("copy", CustomKeys.O, Control, true));
            var (open, copy) = (group.First(), group.Last());
            Assert.False(copy.IsUsable);

            // Moving open to P frees Ctrl+O, so the now-usable copy can take it when the manager
            // submits; an empty result means no key failed.
            open.SelectedKey = CustomKeys.P;
            copy.IsUsable = true;
            Assert.Empty(manager.Submit());
            // Once both keys are registered, each holds its own registration code.
            Assert.NotEqual(((IGlobalHotKey)open).Code, ((IGlobalHotKey)copy).Code);

            Assert.True(manager.TryDispose("g"));
            // One Add for the group on the manager, then two Adds for the keys in the group (the
            // refused one included), then a Remove when the group is disposed.
            Assert.Equal([NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove], events);
            Assert.True(manager.TryRegister("h"));
            // Ctrl+P was held by open in the disposed group, so registering it again shows that
            // disposal released it.
            Assert.True(manager["h"].TryRegister("again", CustomKeys.P, Control, true));
        }

        [Fact]
        public void Batches_AnnounceEachNewItemOnce()
        {
            using var manager = new GlobalHotKeyManager(new IntPtr(5));
            var added = new List<object>();
            manager.CollectionChanged += (_, e) => added.AddRange(e.NewItems!.Cast<object>());
            var (x, y) = (new GlobalHotKeyGroup(new IntPtr(5), "x"), new GlobalHotKeyGroup(new IntPtr(5), "y"));
            // Range registration returns the groups it could not add; an empty result means both
            // went in, and they are announced in order.
            Assert.Empty(manager.TryRegisterRange([x, y]));
            Assert.Equal([x, y], added);

            added.Clear();
            x.CollectionChanged += (_, e) => added.AddRange(e.NewItems!.Cast<object>());
            x.TryRegister("a", CustomKeys.A, Alt | Shift, true);
            var b = new GlobalHotKey(new IntPtr(5), "b", CustomKeys.B, Alt | Shift);
            // The a in this batch repeats the key registered just above, so the batch announces
            // only b; the first entry in added comes from that earlier TryRegister.
            Assert.Empty(x.TryRegisterBatch([new GlobalHotKey(new IntPtr(5), "a", CustomKeys.A, Alt | Shift), b]));
            Assert.Equal([x.First(), b], added);
        }

        [Fact]
        public void GoBackRestoresLastSubmitted_ResetRestoresDefaults()
        {
            using var manager = new GlobalHotKeyManager(new IntPtr(2));
            manager.TryRegister("g");
            var group = manager["g"];
            group.TryRegister("find", CustomKeys.F, Control | Shift, true);
            var find = group.Single();
            find.SelectedKey = CustomKeys.G;
            Assert.Empty(manager.Submit());
            find.SelectedKey = CustomKeys.H;
            find.IsSelectShift = false;
            // GoBack drops the unsubmitted H and the cleared Shift, and returns to the last
            // submitted state, G with Shift, with no pending change.
            manager.GoBack();
            // The text form is the name, then the modifiers, the key and the last TryRegister
            // argument, joined by +.
            Assert.Equal("find (Control+Shift+G+True)", find.ToString());
            Assert.False(find.HasChanged);

            // Reset brings keys back to the values they were registered with, F here, and reports
            // no failures.
            Assert.Empty(manager.Reset());
            Assert.Equal("find (Control+Shift+F+True)", find.ToString());
            Assert.True(group.TryRegister("other", CustomKeys.G, Control | Shift, true));
            // After the reset Ctrl+Shift+F is held again and G is free, so other succeeds and
            // clash is refused.
            Assert.False(group.TryRegister("clash", CustomKeys.F, Control | Shift, true));
        }

        [Fact]
        public void RefusedChange_KeepsTheEarlierRegistration()
        {
            using var manager = new GlobalHotKeyManager(new IntPtr(4));
            manager.TryRegister("g");
            var group = manager["g"];
            group.TryRegister("save", CustomKeys.S, Control | Alt, true);
            group.TryRegister("print", CustomKeys.P, Control | Alt, true);
            var save = group.First();
            var code = ((IGlobalHotKey)save).Code;
            save.SelectedKey = CustomKeys.P;
            // Ctrl+Alt+P is held by print, so submitting save with P fails and the result lists
            // it.
            Assert.NotEmpty(manager.Submit());
            save.GoBack();
            // After GoBack, save submits its earlier S combination again and gets the same code,
            // and S stays held, as the refused clash below shows.
            Assert.True(save.Submit() && save.IsUsable);
            Assert.Equal(code, ((IGlobalHotKey)save).Code);
            Assert.False(group.TryRegister("clash", CustomKeys.S, Control | Alt, true));
        }

        [Fact]
        public void ConfigFileManager_WritesGroupOnSaveAndReadsItBack()
        {
            // The config is read from the executable's directory, so the test seeds that file with
            // an empty JSON object there and deletes it at the end.
            var path = Path.Combine(AppStatics.ExeDirectory, HotKeyConfig.Name);
            File.WriteAllText(path, "{}");
            string[] section = ["HotKeys", "Main"];
            try
            {
                var config = new HotKeyConfig();
                using (var manager = new GlobalConfigFileHotKeyManager(new IntPtr(3), config))
                {
                    // The section array is the JSON path under which the group's keys are stored.
                    manager.TryRegister("g", section);
                    manager["g"].TryRegister("Open", CustomKeys.O, Control | Shift, true);
                    manager["g"].TryRegister("Quit", CustomKeys.Q, Alt, false);
                    config.Dispose();
                }
                // The config and the manager are both disposed before the file is read, and the
                // key's text form is expected in it.
                Assert.Contains("Open (Control+Shift+O+True)", File.ReadAllText(path));

                config = new HotKeyConfig();
                using var again = new GlobalConfigFileHotKeyManager(new IntPtr(3), config);
                // A fresh config reads the saved section back, so the keys return with their
                // stored combinations and no pending change.
                Assert.True(again.TryRegister("g", section));
                var keys = again["g"].ToDictionary(k => k.Name);
                Assert.Equal("Open (Control+Shift+O+True)", keys["Open"].ToString());
                Assert.False(keys["Open"].HasChanged);
                Assert.Equal("Quit (Alt+Q+False)", keys["Quit"].ToString());

                // Disposing the group and then the config is expected to remove the group's keys
                // from the file.
                Assert.True(again.TryDispose("g"));
                config.Dispose();
                Assert.DoesNotContain("Open", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
