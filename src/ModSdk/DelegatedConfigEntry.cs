using BepInEx.Configuration;
using System;

namespace soldavex.ModSdk
{
    /// <summary>
    /// A setting whose value comes from the plug-in's config file or, for one made with
    /// defaultValue true, from the server that the player has joined.
    /// </summary>
    public class DelegatedConfigEntry<T>
    {
        private readonly bool m_serverEnforced;
        private readonly EventHandler m_configurationCallback;
        private ConfigEntry<T> m_configEntry;

        public DelegatedConfigEntry(bool defaultValue, EventHandler configurationCallback = null)
        {
            m_serverEnforced = defaultValue;
            m_configurationCallback = configurationCallback;
        }

        public ConfigEntry<T> ConfigEntry
        {
            get => m_configEntry;
            set
            {
                m_configEntry = value;
                if (m_configurationCallback != null)
                {
                    m_configEntry.SettingChanged += m_configurationCallback;
                }
                if (m_serverEnforced)
                {
                    ServerConfiguration.Instance.Register(m_configEntry);
                }
            }
        }

        public T Value => ServerConfiguration.Instance.TryGetServerValue(m_configEntry, out var value) ? (T)value : m_configEntry.Value;
    }
}
