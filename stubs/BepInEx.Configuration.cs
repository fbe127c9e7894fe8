// Stand-in for BepInEx.Configuration, BepInEx's settings: a ConfigFile binds entries to a real .cfg
// file, reads what a user saved there and writes the file again after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }

            string section = "";
            foreach (string line in File.ReadAllLines(configPath).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// A value saved under the section and key wins over the default, unless it doesn't parse.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (_saved.TryGetValue((section, key), out string saved))
            {
                try
                {
                    value = (T)TomlTypeConverter.ConvertToValue(saved, typeof(T));
                }
                catch (Exception)
                {
                    // BepInEx, too, keeps the default for a value it can't read.
                }
            }

            // Real BepInEx hands back the entry already bound under the same section and key; this
            // stub makes and saves a new one on every call, so binding twice gives two entries.
            var entry = new ConfigEntry<T>(this, section, key, configDescription);
            _entries.Add(entry);
            entry.Value = value;
            return entry;
        }

        /// <summary>
        /// Sections sorted by name, each entry as its description on a ## line above Key = value.
        /// </summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Section).OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    // Only a ## description line goes above each value here; BepInEx also writes
                    // its file header and # lines for type and default, and writes back saved
                    // values that no entry has bound, which this stub drops.
                    text.AppendLine("## " + entry.Description.Description).AppendLine(entry.Key + " = " + entry.Serialized).AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }

        internal string Key { get; }

        internal ConfigDescription Description { get; }

        internal abstract string Serialized { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, ConfigDescription description)
            : base(section, key, description)
        {
            _file = file;
        }

        /// <summary>
        /// A value outside the acceptable range is clamped; each change is saved at once.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                // Unlike BepInEx, which returns early on an unchanged value and raises
                // SettingChanged before saving, this setter has no event and saves on every
                // assignment.
                _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                _file.Save();
            }
        }

        internal override string Serialized => TomlTypeConverter.ConvertToString(_value, typeof(T));
    }

    public sealed class ConfigDescription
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

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _minValue;
        private readonly T _maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        /// <summary>
        /// A value outside the range becomes its nearest bound.
        /// </summary>
        public override object Clamp(object value)
        {
            if (_minValue.CompareTo(value) > 0)
            {
                return _minValue;
            }

            return _maxValue.CompareTo(value) < 0 ? _maxValue : value;
        }
    }

    /// <summary>
    /// How values stand in the file: bool, int and float in invariant culture, Color as RRGGBBAA
    /// hex, an enum by its member name.
    /// </summary>
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            if (value is Color color)
            {
                return string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(channel => ((int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f)).ToString("X2")));
            }

            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(Color))
            {
                if (value.Length != 8)
                {
                    throw new FormatException("A color is RRGGBBAA.");
                }

                uint rgba = uint.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return new Color((rgba >> 24) / 255f, (rgba >> 16 & 255) / 255f, (rgba >> 8 & 255) / 255f, (rgba & 255) / 255f);
            }

            return valueType.IsEnum ? Enum.Parse(valueType, value, true) : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }
    }
}
