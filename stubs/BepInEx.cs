// Stand-in for BepInEx 5: the plug-in attribute and base class, config files under BepInEx/config, log
// sources that write to the console, and the chainloader's list of loaded plug-ins.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public class PluginInfo { public BaseUnityPlugin Instance { get; internal set; } }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // The chainloader lists each plug-in as it is created.
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
            Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Instance = this };
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Setting Value here raises no SettingChanged event and saves nothing, unlike BepInEx's
    /// ConfigEntry.
    /// </summary>
    public class ConfigEntry<T> { public T Value { get; set; } }

    // Reads the user's values from a file of [Section] and Key = Value lines; # starts a comment.
    public class ConfigFile
    {
        readonly Dictionary<string, string> written = new Dictionary<string, string>();
        readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) written[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Nothing is ever written back to the file here. BepInEx's Bind adds the setting to the
        /// .cfg and saves it when SaveOnConfigSet is on, as it is by default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (TryGetEntry(section, key, out ConfigEntry<T> entry)) return entry;
            entry = new ConfigEntry<T> { Value = defaultValue };
            if (written.TryGetValue(section + "\n" + key, out string text))
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            entries[section + "\n" + key] = entry;
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue(section + "\n" + key, out object found);
            entry = found as ConfigEntry<T>;
            return entry != null;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
    }
}
