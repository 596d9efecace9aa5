// Stand-in for BepInEx.Configuration, the plug-in loader's settings: a config file that is read
// and written as text ([Section], "## description", "Key = value"), and its typed entries.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        internal readonly object m_ioLock = new object();
        private Dictionary<ConfigDefinition, string> m_values = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            Reload();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same key twice adds a second entry in this stub, whereas BepInEx returns
            // the entry already bound.
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            m_entries.Add(entry);
            if (m_values.TryGetValue(entry.Definition, out var value))
            {
                entry.SetSerializedValue(value);
            }
            Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again and sets every bound entry to the value that it holds.
        /// </summary>
        public void Reload()
        {
            lock (m_ioLock)
            {
                m_values = new Dictionary<ConfigDefinition, string>();
                var section = "";
                foreach (var line in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0])
                {
                    var text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        section = text.Substring(1, text.Length - 2).Trim();
                    }
                    else if (!text.StartsWith("#") && text.Contains('='))
                    {
                        var parts = text.Split('=', 2);
                        m_values[new ConfigDefinition(section, parts[0].Trim())] = parts[1].Trim();
                    }
                }
                foreach (var entry in m_entries.Where(e => m_values.ContainsKey(e.Definition)))
                {
                    entry.SetSerializedValue(m_values[entry.Definition]);
                }
            }
        }

        public void Save()
        {
            lock (m_ioLock)
            {
                var text = new StringBuilder();
                foreach (var section in m_entries.GroupBy(e => e.Definition.Section))
                {
                    text.AppendLine($"[{section.Key}]").AppendLine();
                    foreach (var entry in section)
                    {
                        text.AppendLine($"## {entry.Description.Description}");
                        text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}").AppendLine();
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                File.WriteAllText(ConfigFilePath, text.ToString());
            }
        }
    }

    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Nothing here checks that min is below max, whereas BepInEx throws when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            return MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public Type SettingType { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            return TypeDescriptor.GetConverter(SettingType).ConvertToInvariantString(BoxedValue);
        }

        /// <summary>
        /// A value that does not parse leaves the setting as it was.
        /// </summary>
        public void SetSerializedValue(string value)
        {
            // Only format and argument errors are caught, and silently. BepInEx catches any
            // exception and logs a warning.
            try
            {
                BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), description)
        {
            m_value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                if (Description.AcceptableValues != null)
                {
                    value = (T)Description.AcceptableValues.Clamp(value);
                }
                // Held while the value is set and saved, so that a reload cannot read the file in
                // between and set the value back.
                lock (ConfigFile.m_ioLock)
                {
                    if (EqualityComparer<T>.Default.Equals(m_value, value))
                    {
                        return;
                    }
                    m_value = value;
                    ConfigFile.Save();
                }
                SettingChanged?.Invoke(this, new SettingChangedEventArgs(this));
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    public class KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        public KeyCode[] Modifiers { get; }
    }
}
