/*
 * Checks how settings reach the plugin from outside memory: edits to the cfg and YAML files on
 * disk are picked up while frames run, every entry is registered with the config sync object with
 * the right synced flag, and the debug switch decides whether debug lines are logged. File edits
 * go through TestHost.WaitFor, which rewrites the file about once a second until the change shows.
 * Each test puts the earlier value or file text back so later tests see the starting state.
 */
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using Xunit;

namespace SolviZo.Tests
{
    public class SettingsTests
    {
        public SettingsTests() => TestHost.Ensure();

        private static string CfgPath => Path.Combine(TestHost.ConfigPath, "lanbefen_BianJieGongYi.cfg");
        private static string YmlPath => Path.Combine(TestHost.ConfigPath, "sysavex：便捷工艺", "lanbefen_BianJieGongYi.yml");
        /// <summary>
        /// Returns the shared data of the Wood item, whose maximum stack size follows the stack
        /// multiplier.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Wood => ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>().m_itemData.m_shared;

        [Fact]
        public void EditingTheCfgOnDiskReloadsTheEntryAndRunsItsHandler()
        {
            string original = File.ReadAllText(CfgPath);
            // The NotEqual check below shows the cfg held that exact line, so the edit really
            // changes the file.
            string edited = original.Replace("物品堆叠倍率 = 10", "物品堆叠倍率 = 3");
            Assert.NotEqual(original, edited);
            try
            {
                Assert.True(TestHost.WaitFor(() => SolviZoPlugin.ItemStackMultiplier.Value == 3f, () => File.WriteAllText(CfgPath, edited)));
                // At multiplier 3 Wood stacks to 150, and at 10 it stacks to 500, which is 50
                // times the multiplier.
                Assert.Equal(150, Wood.m_maxStackSize);
            }
            finally
            {
                // Setting the entry back in memory runs its handler again, which the check after
                // finally sees as 500.
                SolviZoPlugin.ItemStackMultiplier.Value = 10f;
            }
            Assert.Equal(500, Wood.m_maxStackSize);
        }

        [Fact]
        public void EditingTheYamlReparsesItAndABrokenOneOnlyLogs()
        {
            string original = File.ReadAllText(YmlPath);
            try
            {
                // The file is rewritten repeatedly until the parsed groups contain Metal.
                Assert.True(TestHost.WaitFor(() => SolviZoPlugin.Groups.ContainsKey("Metal"),
                    () => File.WriteAllText(YmlPath, "groups:\n  Metal: [Copper, Tin]\n")));
                Assert.Equal(new[] { "Copper", "Tin" }, SolviZoPlugin.Groups["Metal"]);

                int lines = GameHost.LogLines.Count;
                // A tab in the indentation makes the YAML invalid, and the error that is logged
                // mentions Tab.
                Assert.True(TestHost.WaitFor(() => GameHost.LogLines.Skip(lines).Any(l => l.StartsWith("[Error") && l.Contains("Tab")),
                    () => File.WriteAllText(YmlPath, "groups:\n\tMetal: [Copper]\n")));
                // After a few more frames the previous groups must still be there, so a failed
                // parse keeps the last good data.
                GameHost.Frames(3);
                Assert.Equal(new[] { "Copper", "Tin" }, SolviZoPlugin.Groups["Metal"]);
            }
            finally
            {
                // Writes the saved text back and waits until its piece_chest_wood entry has been
                // parsed again; the result of the wait is ignored.
                TestHost.WaitFor(() => SolviZoPlugin.YamlData.ContainsKey("piece_chest_wood"), () => File.WriteAllText(YmlPath, original));
            }
        }

        [Fact]
        public void SyncedEntriesAreRegisteredSyncedAndLocalOnesNot()
        {
            // ConfigSync and its _entries dictionary are private, so both are read by reflection;
            // the dictionary is keyed by config entry.
            object configSync = AccessTools.Field(typeof(SolviZoPlugin), "ConfigSync").GetValue(null);
            var registered = (IDictionary)AccessTools.Field(configSync.GetType(), "_entries").GetValue(configSync);
            foreach (var pair in SolviZoPlugin.CfgFile)
            {
                object synced = registered[pair.Value];
                Assert.NotNull(synced);
                bool isSynced = (bool)AccessTools.Property(synced.GetType(), "SynchronizedConfig").GetValue(synced);
                // An entry is synced exactly when its description ends with 「[服务器同步]」.
                Assert.Equal(pair.Value.Description.Description.EndsWith("[服务器同步]"), isSynced);
            }

            // Assigning a local value to the YAML container parses it into Groups straight away,
            // without any file write.
            SolviZoPlugin.ContainerData.AssignLocalValue("groups:\n  Synced: [Wood]\n");
            Assert.Equal(new[] { "Wood" }, SolviZoPlugin.Groups["Synced"]);
        }

        [Fact]
        public void DebugLinesAppearAtInfoLevelOnlyWhileDebugLogsIsOn()
        {
            int lines = GameHost.LogLines.Count;
            // This line is written while DebugLogs is off and must not appear; the next one is
            // written while it is on and must show at Info level.
            SolviZoPlugin.Log.LogDebug("调试行一");
            SolviZoPlugin.DebugLogs.Value = true;
            SolviZoPlugin.Log.LogDebug("调试行二");
            SolviZoPlugin.DebugLogs.Value = false;

            var written = GameHost.LogLines.Skip(lines).ToList();
            Assert.DoesNotContain(written, l => l.Contains("调试行一"));
            Assert.Contains(written, l => l.StartsWith("[Info") && l.Contains("调试行二"));
        }
    }
}
