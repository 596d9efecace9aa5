// Stand-in for BepInEx, the game's plug-in loader (not served): the plug-in's attributes, its base
// class and the loader's paths, with only the members that the plug-in calls.
using BepInEx.Configuration;
using System;
using System.IO;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath = "BepInEx/config";
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }

        public ConfigFile Config { get; }
    }
}
