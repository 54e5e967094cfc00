/*
 * Checks what plugin start-up leaves behind: every config entry written under its section in the
 * cfg file, the embedded example YAML written to disk, and every Harmony patch class applied under
 * the plugin's id. One test runs the host assembly as a separate dotnet process against a fresh
 * temp directory, to see the start-up output and to check that an existing YAML is kept. Another
 * test repeats detection and patching as if another UI plugin were present, then restores the
 * normal patched state for the tests that follow.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using SolviZo.Example;
using Xunit;

namespace SolviZo.Tests
{
    public class StartTests
    {
        public StartTests() => TestHost.Ensure();

        private static string EmbeddedExample()
        {
            using Stream stream = typeof(SolviZoPlugin).Assembly.GetManifestResourceStream("lanbefen_BianJieGongYi.Example.yml");
            // Reads the example YAML embedded in the plugin assembly, which start-up must have
            // written to disk unchanged.
            return new StreamReader(stream).ReadToEnd();
        }

        // [HarmonyPatch] 标出的补丁类
        private static HashSet<string> PatchClasses() => typeof(SolviZoPlugin).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes<HarmonyPatch>().Any() || t.GetMethods(AccessTools.all).Any(m => m.GetCustomAttributes<HarmonyPatch>().Any()))
            .Select(t => t.FullName).ToHashSet();

        // 某个 Harmony id 实际挂上的补丁所在的类
        private static HashSet<string> AppliedClasses(string owner) => Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers))
            .Where(p => p.owner == owner)
            .Select(p => p.PatchMethod.DeclaringType.FullName).ToHashSet();

        [Fact]
        public void AwakeBindsEveryEntryWritesTheYamlAndAppliesEveryPatch()
        {
            // No error lines were logged while the host booted.
            Assert.Equal(0, TestHost.LoadErrors);
            string cfg = File.ReadAllText(Path.Combine(TestHost.ConfigPath, "lanbefen_BianJieGongYi.cfg"));
            foreach (var pair in SolviZoPlugin.CfgFile)
            {
                // A section body runs from its header to the next line that starts with [, or to
                // the end of the file, and the key must start a line within it.
                int section = cfg.IndexOf("[" + pair.Key.Section + "]");
                Assert.True(section >= 0, pair.Key.Section);
                int next = cfg.IndexOf("\n[", section + 1);
                string body = next < 0 ? cfg.Substring(section) : cfg.Substring(section, next - section);
                Assert.Contains("\n" + pair.Key.Key + " = ", body);
            }
            Assert.Equal(EmbeddedExample(), File.ReadAllText(Path.Combine(TestHost.ConfigPath, "sysavex：便捷工艺", "lanbefen_BianJieGongYi.yml")));
            // The classes carrying HarmonyPatch on the type or on a method must equal, once both
            // are sorted, the classes whose patches are registered under ModGUID.
            Assert.Equal(PatchClasses().OrderBy(n => n), AppliedClasses(SolviZoPlugin.ModGUID).OrderBy(n => n));
        }

        [Fact]
        public void ExampleStartPrintsTheLogAndKeepsAnExistingYaml()
        {
            // Creates a unique temp directory with a YAML already in place, which start-up must
            // leave untouched.
            string dir = Path.Combine(Path.GetTempPath(), "solvizo-start-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sysavex：便捷工艺"));
            string yml = Path.Combine(dir, "sysavex：便捷工艺", "lanbefen_BianJieGongYi.yml");
            File.WriteAllText(yml, "piece_chest_wood:\n  exclude: [Wood]\n");

            // Runs the host assembly through dotnet with the directory as its argument, and reads
            // standard output to the end before waiting for exit.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameHost).Assembly.Location}\" \"{dir}\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("欢迎使用懒濑的便捷工艺mod", output);
            Assert.DoesNotContain("[Error", output);
            // The existing YAML is unchanged, and the missing cfg has been created.
            Assert.Equal("piece_chest_wood:\n  exclude: [Wood]\n", File.ReadAllText(yml));
            Assert.True(File.Exists(Path.Combine(dir, "lanbefen_BianJieGongYi.cfg")));
        }

        [Fact]
        public void SeneaLPresentSkipsOnlyTheYieldedPatchClasses()
        {
            // Awake 里的这两步：先探测，再挂补丁；这里换成装了 SeneaL UI 的情形重做一遍
            Harmony harmony = SolviZoPlugin.Harmony;
            // Removes all patches under the plugin's id, then registers a plugin info under the
            // other UI plugin's id so detection finds it.
            harmony.UnpatchAll(SolviZoPlugin.ModGUID);
            Chainloader.PluginInfos["seneaL.valheim.ui"] = new BepInEx.PluginInfo();
            try
            {
                // With auto-yield on, the classes for which ShouldYieldPatch is true are skipped:
                // the piece list and selected grid patches are left out, but the open menu patch
                // still applies.
                SeneaLCompat.Detect(SolviZoPlugin.Log, SeneaLCompat.AutoYieldEnabled);
                SeneaLCompat.ApplyPatches(harmony, typeof(SolviZoPlugin).Assembly);
                HashSet<string> applied = AppliedClasses(SolviZoPlugin.ModGUID);
                Assert.Equal(PatchClasses().Where(n => !SeneaLCompat.ShouldYieldPatch(n)).OrderBy(n => n), applied.OrderBy(n => n));
                Assert.DoesNotContain("SolviZo.BuildHudPieceListPatch", applied);
                Assert.DoesNotContain("SolviZo.BuildHudSelectedGridPatch", applied);
                Assert.Contains("SolviZo.BuildHudOpenMenuPatch", applied);

                harmony.UnpatchAll(SolviZoPlugin.ModGUID);
                // With auto-yield off, every patch class applies again, even though the other
                // plugin is still registered.
                SeneaLCompat.AutoYieldEnabled.Value = false;
                SeneaLCompat.ApplyPatches(harmony, typeof(SolviZoPlugin).Assembly);
                Assert.Equal(PatchClasses().Count, AppliedClasses(SolviZoPlugin.ModGUID).Count);
            }
            finally
            {
                // Removes the added plugin entry, turns auto-yield back on, and reruns detection
                // and patching so that later tests run with the normal patch set.
                harmony.UnpatchAll(SolviZoPlugin.ModGUID);
                SeneaLCompat.AutoYieldEnabled.Value = true;
                Chainloader.PluginInfos.Remove("seneaL.valheim.ui");
                SeneaLCompat.Detect(SolviZoPlugin.Log, SeneaLCompat.AutoYieldEnabled);
                SeneaLCompat.ApplyPatches(harmony, typeof(SolviZoPlugin).Assembly);
            }
        }
    }
}
