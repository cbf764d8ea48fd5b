// Stand-in for BepInEx's configuration (BepInEx.Configuration): a config file of "[Section]" and
// "key = value" lines ("#" comments hold descriptions), written on every bind and change and read
// back by Reload; its entries, their descriptions and ranges, and KeyboardShortcut. Lines that no
// bound entry claims are kept and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration {
    public class ConfigFile {
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly List<(string section, string key, string text)> orphans = new List<(string, string, string)>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit) {
            ConfigFilePath = configPath;
            if(File.Exists(configPath)) orphans.AddRange(ReadFile());
            if(saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) {
            if(Find(section, key) is ConfigEntryBase bound) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            int saved = orphans.FindIndex(o => o.section == section && o.key == key);
            if(saved >= 0) {
                entry.Set(Parse(orphans[saved].text, typeof(T)), false);
                orphans.RemoveAt(saved);
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file back into the bound entries; an entry whose value changes raises SettingChanged.</summary>
        public void Reload() {
            var lines = ReadFile();
            orphans.Clear();
            orphans.AddRange(lines.Where(l => Find(l.section, l.key) == null));
            foreach(var (section, key, text) in lines) {
                var entry = Find(section, key);
                entry?.Set(Parse(text, entry.SettingType), true);
            }
        }

        ConfigEntryBase Find(string section, string key) => entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);

        List<(string section, string key, string text)> ReadFile() {
            var lines = new List<(string, string, string)>();
            string section = "";
            foreach(var raw in File.ReadAllLines(ConfigFilePath)) {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if(line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if(!line.StartsWith("#") && eq > 0) lines.Add((section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
            return lines;
        }

        internal void Save() {
            var text = new StringBuilder();
            foreach(var section in entries.Select(e => e.Definition.Section).Concat(orphans.Select(o => o.section)).Distinct()) {
                text.AppendLine($"[{section}]").AppendLine();
                foreach(var entry in entries.Where(e => e.Definition.Section == section)) {
                    // Only the description is written above a key; BepInEx also writes the setting
                    // type, default value and any acceptable range as # lines.
                    if(!string.IsNullOrEmpty(entry.Description?.Description)) text.AppendLine($"## {entry.Description.Description}");
                    text.AppendLine($"{entry.Definition.Key} = {Write(entry.BoxedValue)}").AppendLine();
                }
                foreach(var orphan in orphans.Where(o => o.section == section)) text.AppendLine($"{orphan.key} = {orphan.text}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        /// <summary>
        /// A shortcut is written as its main key alone and a Vector2 as "x, y"; BepInEx also writes
        /// a shortcut's modifiers and writes a Vector2 as JSON.
        /// </summary>
        static string Write(object value) => value switch {
            KeyboardShortcut shortcut => shortcut.MainKey.ToString(),
            Vector2 v => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", v.x, v.y),
            _ => ((IConvertible)value).ToString(CultureInfo.InvariantCulture)
        };

        static object Parse(string text, Type type) {
            if(type.IsEnum) return Enum.Parse(type, text, true);
            if(type == typeof(KeyboardShortcut)) return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true));
            if(type == typeof(Vector2)) {
                var xy = text.Split(',');
                return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigDefinition {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Any section or key is accepted here; BepInEx throws ArgumentException on characters such
        /// as '=' or square brackets.
        /// </summary>
        public ConfigDefinition(string section, string key) {
            Section = section;
            Key = key;
        }
    }

    public class ConfigDescription {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        /// <summary>
        /// A null description is accepted here; BepInEx throws ArgumentNullException.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
        readonly T min, max;

        /// <summary>
        /// A min above max is accepted here; BepInEx's constructor throws ArgumentException.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) {
            min = minValue;
            max = maxValue;
        }

        internal override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public abstract class ConfigEntryBase {
        internal readonly ConfigFile file;

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        internal Type SettingType { get; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description) {
            this.file = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public abstract object BoxedValue { get; }

        /// <summary>Takes the value (within the acceptable values); on a change, notify saves the file and raises SettingChanged.</summary>
        internal abstract void Set(object value, bool notify);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) {
            Set(defaultValue, false);
        }

        public T Value {
            get => value;
            set => Set(value, true);
        }

        public override object BoxedValue => value;

        internal override void Set(object newValue, bool notify) {
            var clamped = (T)(Description?.AcceptableValues?.Clamp(newValue) ?? newValue);
            if(Equals(value, clamped)) return;
            value = clamped;
            if(!notify) return;
            file.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public struct KeyboardShortcut {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;
    }
}
