/*
 * Checks that a client connected to a dedicated server takes the server's reload speed but keeps
 * its own log level.
 */
using soldavex.ModSdk;
using soldavex.ValheimMods;
using Xunit;

namespace FastArbalest.Tests
{
    public class ServerTests : PluginTest
    {
        [Fact]
        public void ADedicatedServerEnforcesItsGameplaySettingsButNotTheLogLevel()
        {
            // One process plays both ends of one connection: the player's side is set up first.
            var (serverEnd, playerEnd) = ZRpc.Connect();
            new ZNet().OnNewConnection(new ZNetPeer { m_rpc = playerEnd });
            Cfg.reloadSpeed.ConfigEntry.Value = 50;
            Cfg.debugLevel.ConfigEntry.Value = Logging.LogLevels.Trace;
            // At the moment the server end connects, its settings are reload speed 50 and log
            // level Trace.
            new ZNet { m_isServer = true }.OnNewConnection(new ZNetPeer { m_rpc = serverEnd });

            // These local edits come after the connection. The effective reload speed stays at the
            // server's 50 while the entry holds 100, so the 4-second reload becomes 2. The log
            // level follows the local Info.
            Cfg.reloadSpeed.ConfigEntry.Value = 100;
            Cfg.debugLevel.ConfigEntry.Value = Logging.LogLevels.Info;
            Assert.Equal(50, Cfg.reloadSpeed.Value);
            Assert.Equal(100, Cfg.reloadSpeed.ConfigEntry.Value);
            Assert.Equal(2f, crossbow.GetWeaponLoadingTime());
            Assert.Equal(Logging.LogLevels.Info, Cfg.debugLevel.Value);
        }
    }
}
