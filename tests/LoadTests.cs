using HarmonyLib;
using soldavex.ModSdk;
using soldavex.ValheimMods;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FastArbalest.Tests
{
    public class LoadTests : PluginTest
    {
        private static int PatchedMethods()
        {
            return Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(soldavex.ValheimMods.FastArbalest.PLUGIN_GUID));
        }

        [Fact]
        public void LoadingBindsTheSettingsAndPatchesAndDestroyingRemovesThem()
        {
            // Only "Key = value" lines are taken, in the order Save writes them, which is bind
            // order.
            var settings = File.ReadAllLines(ConfigPath).Where(l => l.Contains(" = ")).ToArray();
            Assert.Equal(new[] { "LogLevel = Info", "Proportional Damage = True", "Reload Rate = 100", "Pausable Reload = False",
                "Sling Loaded = False", "Realistic Recoil = False", "Realistic Knockback = False" }, settings);
            // Every method patched under the plug-in's GUID must be unpatched when the plug-in is
            // destroyed.
            Assert.Equal(15, PatchedMethods());

            UnityEngine.Object.Destroy(plugin);
            Assert.Equal(0, PatchedMethods());
        }

        [Fact]
        public void ChangesInCodeAndEditsOfTheFileReachTheSettingsAndTheLog()
        {
            Cfg.debugLevel.ConfigEntry.Value = Logging.LogLevels.Debug;
            Assert.Equal(Logging.LogLevels.Debug, soldavex.ValheimMods.FastArbalest.Log.LogLevel);

            File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath)
                .Replace("LogLevel = Debug", "LogLevel = Trace").Replace("Reload Rate = 100", "Reload Rate = 5"));
            // The watcher reloads on another thread, so the test waits up to 5 s for the new rate.
            SpinWait.SpinUntil(() => Cfg.reloadSpeed.Value != 100, 5000);
            Assert.Equal(Logging.LogLevels.Trace, soldavex.ValheimMods.FastArbalest.Log.LogLevel);
            // The 5 written to the file is read back as 10, because the setting's accepted range
            // raises it.
            Assert.Equal(10, Cfg.reloadSpeed.Value);
        }
    }
}
