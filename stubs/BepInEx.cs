// Stand-in for the BepInEx 5 mod loader (BepInEx, .Configuration, .Logging, .Bootstrap). Not its code: plug-in
// loading, a config file read and written through ini-parser, and log sources that print to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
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

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            // The path is relative to the working directory, whereas BepInEx puts plug-in config
            // files in its config folder under the game's root.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Records every BepInPlugin class of the assembly and adds it to the manager object, which runs its Awake.</summary>
        public static void LoadPlugins(Assembly assembly)
        {
            var manager = GameObject.Find("BepInEx_Manager") ?? new GameObject("BepInEx_Manager");
            // Only the one assembly passed in is searched, and plug-ins are added in reflection
            // order, with no dependency sorting as BepInEx does.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null)
                {
                    continue;
                }
                var info = new PluginInfo { Metadata = metadata };
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath) => ConfigFilePath = configPath;

        public string ConfigFilePath { get; }

        /// <summary>
        /// Binding a section and key a second time adds another entry, whereas BepInEx returns the
        /// existing one. The file is read again on each Bind, and nothing is written until Save is
        /// called.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            var stored = File.Exists(ConfigFilePath) ? new FileIniDataParser().ReadFile(ConfigFilePath)[section][key] : null;
            if (stored != null)
            {
                entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), stored) : (T)Convert.ChangeType(stored, typeof(T));
            }
            entries.Add(entry);
            return entry;
        }

        /// <summary>Writes every bound entry, with its description, under its section.</summary>
        public void Save()
        {
            var data = new IniData();
            foreach (var entry in entries)
            {
                data.Sections.AddSection(entry.Section);
                data[entry.Section].AddKey(entry.Key, entry.BoxedValue.ToString());
                data[entry.Section].GetKeyData(entry.Key).Comments.Add(" " + entry.Description);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            new FileIniDataParser().WriteFile(ConfigFilePath, data);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, string description) : base(section, key, description) => value = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue => value;
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogError(object data) => Write("Error", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogInfo(object data) => Write("Info", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}
