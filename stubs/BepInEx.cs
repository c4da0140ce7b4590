// Stand-in for BepInEx: the plug-in base class, its attributes, logging and config files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version stays the raw string in this stub, while BepInEx parses it into a
        /// System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        /// <summary>
        /// Both arguments are dropped in this stub, unlike BepInEx, which keeps them so its
        /// chainloader can order plug-ins and skip one whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public string Location { get; set; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos[metadata.GUID];
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Filled by the loader (stubs/Host) before it adds the plug-in component.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        /// <summary>
        /// Writes straight to the console here; BepInEx instead raises a log event that its
        /// registered listeners, such as the console and the log file, pick up.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public object DefaultValue { get; }

        public abstract string GetSerializedValue();
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, T defaultValue, string description)
            : base(file, section, key, defaultValue, description)
        {
            _value = value;
        }

        public T Value
        {
            get => _value;
            // No SettingChanged event exists here, and a change always saves the file, whereas
            // BepInEx raises that event and saves only when the file's SaveOnConfigSet is on.
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
            }
        }

        public override string GetSerializedValue() =>
            _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file for keys not bound yet, in file order.
        private readonly List<(string Section, string Key, string Value)> _orphans = new List<(string, string, string)>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            if (File.Exists(_path))
                Read();
            if (saveOnInit)
                Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var existing = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null)
                return (ConfigEntry<T>)existing;

            T value = defaultValue;
            int i = _orphans.FindIndex(o => o.Section == section && o.Key == key);
            if (i >= 0)
            {
                try
                {
                    value = (T)Convert.ChangeType(_orphans[i].Value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                }
                _orphans.RemoveAt(i);
            }

            var entry = new ConfigEntry<T>(this, section, key, value, defaultValue, description);
            _entries.Add(entry);
            // Saves on every new binding here; BepInEx does so only when SaveOnConfigSet is on.
            Save();
            return entry;
        }

        /// <summary>
        /// The file gets only each description and key line, without the header, setting type and
        /// default value comments that BepInEx writes.
        /// </summary>
        public void Save()
        {
            var w = new StringWriter { NewLine = "\n" };
            var sections = _entries.Select(e => e.Section).Concat(_orphans.Select(o => o.Section)).Distinct();
            foreach (var section in sections)
            {
                w.WriteLine("[" + section + "]");
                foreach (var e in _entries.Where(e => e.Section == section))
                {
                    w.WriteLine();
                    w.WriteLine("## " + e.Description);
                    w.WriteLine(e.Key + " = " + e.GetSerializedValue());
                }
                foreach (var o in _orphans.Where(o => o.Section == section))
                {
                    w.WriteLine();
                    w.WriteLine(o.Key + " = " + o.Value);
                }
                w.WriteLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, w.ToString());
        }

        private void Read()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                {
                    string key = line.Substring(0, eq).Trim();
                    _orphans.RemoveAll(o => o.Section == section && o.Key == key);
                    _orphans.Add((section, key, line.Substring(eq + 1).Trim()));
                }
            }
        }
    }
}
