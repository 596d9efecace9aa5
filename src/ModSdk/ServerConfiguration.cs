using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace soldavex.ModSdk
{
    /// <summary>
    /// Keeps the plug-in's config file and reloads it when it is edited on disk. A dedicated server
    /// hands the values of the registered (server-enforced) settings to each player who joins, and
    /// the player's DelegatedConfigEntry then reads the server's value.
    /// </summary>
    public class ServerConfiguration
    {
        public static ServerConfiguration Instance { get; } = new ServerConfiguration();

        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigEntryBase, object> m_serverValues = new Dictionary<ConfigEntryBase, object>();
        private ConfigFile m_configFile;
        private string m_rpcName;
        private FileSystemWatcher m_watcher;

        /// <summary>
        /// Starts over for a newly loaded plug-in: its entries register after this.
        /// </summary>
        public void Setup(ConfigFile configFile, BaseUnityPlugin plugin)
        {
            m_configFile = configFile;
            m_rpcName = plugin.Info.Metadata.GUID + ".ServerConfiguration";
            m_entries.Clear();
            m_serverValues.Clear();
        }

        public void CreateConfigWatcher()
        {
            m_watcher?.Dispose();
            m_watcher = new FileSystemWatcher(Path.GetDirectoryName(m_configFile.ConfigFilePath), Path.GetFileName(m_configFile.ConfigFilePath));
            m_watcher.Changed += (sender, e) => m_configFile.Reload();
            m_watcher.EnableRaisingEvents = true;
        }

        internal void Register(ConfigEntryBase entry)
        {
            m_entries.Add(entry);
        }

        internal bool TryGetServerValue(ConfigEntryBase entry, out object value)
        {
            return m_serverValues.TryGetValue(entry, out value);
        }

        private void OnNewConnection(ZNet net, ZNetPeer peer)
        {
            if (!net.IsServer())
            {
                peer.m_rpc.Register<ZPackage>(m_rpcName, ReceiveValues);
                return;
            }
            var package = new ZPackage();
            package.Write(m_entries.Count);
            foreach (var entry in m_entries)
            {
                package.Write(entry.Definition.Section);
                package.Write(entry.Definition.Key);
                package.Write(entry.GetSerializedValue());
            }
            peer.m_rpc.Invoke(m_rpcName, package);
        }

        private void ReceiveValues(ZRpc rpc, ZPackage package)
        {
            for (var count = package.ReadInt(); count > 0; count--)
            {
                var definition = new ConfigDefinition(package.ReadString(), package.ReadString());
                var value = package.ReadString();
                var entry = m_entries.FirstOrDefault(e => e.Definition == definition);
                if (entry != null)
                {
                    m_serverValues[entry] = TypeDescriptor.GetConverter(entry.SettingType).ConvertFromInvariantString(value);
                }
            }
        }

        /* Patch ZNet so that each new connection hands on or takes in the values */

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
        static class ZNet_OnNewConnection_Patch
        {
            static void Postfix(ZNet __instance, ZNetPeer peer)
            {
                Instance.OnNewConnection(__instance, peer);
            }
        }
    }
}
