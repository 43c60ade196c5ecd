// Stand-in for BepInEx, the plug-in loader: the [BepInPlugin] attribute, the plug-in base class
// with its own config file and log source, the config folder, config files that read and write
// real .cfg text, and log sources that write each line to the console.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>
    /// Marks the class BepInEx loads as a plug-in and names it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Folders the loader works with.
    /// </summary>
    public static class Paths
    {
        private static string DefaultConfigPath => Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");

        /// <summary>
        /// The folder holding the plug-ins' .cfg files. The host may point it elsewhere.
        /// </summary>
        public static string ConfigPath { get; set; } = DefaultConfigPath;

        /// <summary>
        /// Puts the default folder back.
        /// </summary>
        public static void ResetStatics()
        {
            ConfigPath = DefaultConfigPath;
        }
    }

    /// <summary>
    /// The base of every plug-in. Built when the loader adds the plug-in to its GameObject: it
    /// reads the class's [BepInPlugin] and opens the plug-in's config file and log source.
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + GetType().FullName + " has no [BepInPlugin] attribute.");
            }
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        /// <summary>
        /// The plug-in's settings, in [config folder]/[GUID].cfg.
        /// </summary>
        public ConfigFile Config { get; }

        /// <summary>
        /// The log source named after the plug-in.
        /// </summary>
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// What ConfigFile needs from an entry whatever its value type.
    /// </summary>
    internal interface IBoundEntry
    {
        string Section { get; }
        string Key { get; }
        string Description { get; }
        Type SettingType { get; }
        string SerializedValue { get; }
        string SerializedDefault { get; }
    }

    /// <summary>
    /// A settings file. Values found in the file when it is opened are handed to the entries bound
    /// later; Save writes every bound entry back.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _fileValues = new Dictionary<(string Section, string Key), string>();
        private readonly Dictionary<(string Section, string Key), IBoundEntry> _entries = new Dictionary<(string Section, string Key), IBoundEntry>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// The entry for section and key, made on first use with the value from the file when it
        /// has a readable one, else the default. Binding it again returns the same entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out IBoundEntry existing))
            {
                if (existing is ConfigEntry<T> same)
                {
                    return same;
                }
                throw new ArgumentException("The setting [" + section + "] " + key + " is already bound as " + existing.SettingType.Name + ".");
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_fileValues.TryGetValue((section, key), out string text) && ConfigEntry<T>.TryParse(text, out T value))
            {
                entry.Value = value;
            }
            _entries[(section, key)] = entry;
            return entry;
        }

        /// <summary>
        /// Writes every bound entry, grouped by section, creating the folder when needed.
        /// </summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, IBoundEntry> section in _entries.Values.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (IBoundEntry entry in section.OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    if (!string.IsNullOrEmpty(entry.Description))
                    {
                        text.AppendLine("## " + entry.Description.Replace("\n", "\n## "));
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + entry.SerializedDefault);
                    text.AppendLine(entry.Key + " = " + entry.SerializedValue);
                    text.AppendLine();
                }
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Reads "Key = Value" lines under "[Section]" lines; lines starting with # are comments.
        /// </summary>
        private void Read()
        {
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }
                _fileValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }
    }

    /// <summary>
    /// One bound setting of a config file.
    /// </summary>
    public sealed class ConfigEntry<T> : IBoundEntry
    {
        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
            Value = defaultValue;
        }

        /// <summary>
        /// The file the entry is bound in.
        /// </summary>
        public ConfigFile ConfigFile { get; }

        public T DefaultValue { get; }

        public T Value { get; set; }

        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }

        string IBoundEntry.Section => Section;
        string IBoundEntry.Key => Key;
        string IBoundEntry.Description => Description;
        Type IBoundEntry.SettingType => typeof(T);
        string IBoundEntry.SerializedValue => Serialize(Value);
        string IBoundEntry.SerializedDefault => Serialize(DefaultValue);

        /// <summary>
        /// Enums by name, other types through their type converter, in the invariant culture.
        /// </summary>
        private static string Serialize(T value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (typeof(T).IsEnum)
            {
                return value.ToString();
            }
            return TypeDescriptor.GetConverter(typeof(T)).ConvertToString(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// False when the text does not read as a T.
        /// </summary>
        internal static bool TryParse(string text, out T value)
        {
            try
            {
                object parsed = typeof(T).IsEnum
                    ? Enum.Parse(typeof(T), text, true)
                    : TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
                if (parsed is T typed)
                {
                    value = typed;
                    return true;
                }
            }
            catch (Exception)
            {
                // An unreadable value keeps the default.
            }
            value = default;
            return false;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// A named log source. Each message is one console line: "[Level  :Source] message".
    /// </summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data)
        {
            Console.Out.WriteLine("[" + level.PadRight(7) + ":" + _sourceName + "] " + data);
        }
    }
}
