// A stand-in for BepInEx, the mod loader, which the package registry here does not serve: a
// plugin's config file, kept in BepInEx's .cfg layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }
        internal ConfigFile ConfigFile;
        internal string Description;
        internal object DefaultValue;
        internal abstract Type SettingType { get; }
        internal abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        /// <summary>A new value is written to the file at once; the value it already has writes nothing.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
            }
        }

        internal void Init(T value) => _value = value;
        internal override Type SettingType => typeof(T);
        internal override object BoxedValue => _value;
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly string _path;
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        /// <summary>The values found in the file when it was opened, by "section\nkey".</summary>
        readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>A value already in the file is kept unless it does not parse; the file is written either way.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { ConfigFile = this, Definition = new ConfigDefinition(section, key), Description = description, DefaultValue = defaultValue };
            entry.Init(_saved.TryGetValue(section + "\n" + key, out string text) && TryParse(text, typeof(T), out object value) ? (T)value : defaultValue);
            // Binding the same section and key again adds a second entry, so Save writes the key
            // twice; BepInEx hands back the entry already bound.
            _entries.Add(entry);
            Save();
            return entry;
        }

        static bool TryParse(string text, Type type, out object value)
        {
            try
            {
                value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { value = null; return false; }
        }

        static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only bound entries are written, so a key read from the file but never bound is lost at
        /// the next save; BepInEx keeps such orphaned entries and writes them back.
        /// </summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Definition.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (ConfigEntryBase e in section)
                    text.Append($"## {e.Description}\n# Setting type: {e.SettingType.Name}\n# Default value: {Format(e.DefaultValue)}\n{e.Definition.Key} = {Format(e.BoxedValue)}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            _entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
