// Stand-in for BepInEx's configuration system (BepInEx.Configuration) under the stand-in host: ConfigFile binds
// typed entries, reads values from an existing .cfg text file and writes one on Save ("[Section]", "## description",
// "Key = value"); ranges clamp values; enums (e.g. KeyCode) are stored by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key)
        {
            if (string.IsNullOrWhiteSpace(section) || section.IndexOfAny(new[] { '[', ']', '\n', '\r' }) >= 0) throw new ArgumentException("Invalid section name: " + section);
            if (string.IsNullOrWhiteSpace(key) || key.IndexOfAny(new[] { '=', '\n', '\r', '[', ']' }) >= 0) throw new ArgumentException("Invalid key name: " + key);
            // This stub trims the names, unlike BepInEx, which throws ArgumentException for
            // leading or trailing whitespace; the stub also accepts tab, backslash and quote
            // characters, which BepInEx rejects.
            Section = section.Trim(); Key = key.Trim();
        }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override int GetHashCode() => (Section.GetHashCode() * 397) ^ Key.GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? new object[0];
        }
    }

    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            // Equal bounds pass here, unlike BepInEx, which requires minValue to be strictly lower
            // than maxValue and throws otherwise.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
        public override string ToDescriptionString() => "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T)) + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType;
            Description = configDescription ?? ConfigDescription.Empty;
            DefaultValue = ClampValue(defaultValue);
        }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        public void SetSerializedValue(string value)
        {
            // A value that cannot be parsed only reaches Logger's recent lines here, unlike
            // BepInEx, which logs a warning that its listeners, the console among them, receive.
            try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
            catch (Exception e) { BepInEx.Logging.Logger.Add($"[Warning:BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }
        protected T ClampValue<T>(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        object ClampValue(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
        protected void OnSettingChanged(object sender) => ConfigFile.OnSettingChanged(sender, this);

        // The entry as written to the .cfg file.
        public void WriteDescription(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                foreach (var line in Description.Description.Replace("\r", "").Split('\n')) sb.Append("## ").Append(line).Append('\n');
            sb.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            sb.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null) sb.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            else if (SettingType.IsEnum)
            {
                sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
                if (SettingType.IsDefined(typeof(FlagsAttribute), false)) sb.Append("# Multiple values can be set at the same time by separating them with , (e.g. Debug, Warning)\n");
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T m_value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            configFile.SettingChanged += (sender, e) => { if (e.ChangedSetting == this) SettingChanged?.Invoke(sender, e); };
            m_value = (T)DefaultValue;
        }

        // Setting clamps through the description's acceptable values; a real change raises SettingChanged
        // (and saves the file when SaveOnConfigSet is on).
        public T Value
        {
            get => m_value;
            set
            {
                value = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                m_value = value;
                OnSettingChanged(this);
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file that no Bind has claimed yet (kept and written back on Save).
        readonly Dictionary<ConfigDefinition, string> m_orphans = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin m_owner;
        readonly object m_lock = new object();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public bool GenerateSettingDescriptions { get; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler ConfigReloaded;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            m_owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");
            lock (m_lock)
            {
                if (m_entries.TryGetValue(configDefinition, out var existing)) return (ConfigEntry<T>)existing;
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                m_entries[configDefinition] = entry;
                if (m_orphans.TryGetValue(configDefinition, out var stored))
                {
                    entry.SetSerializedValue(stored);
                    m_orphans.Remove(configDefinition);
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        // Re-reads the file: bound entries take the stored values, unknown ones are kept as orphans.
        public void Reload()
        {
            lock (m_lock)
            {
                m_orphans.Clear();
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq < 0 || section.Length == 0) continue;
                    var key = line.Substring(0, eq).Trim();
                    var value = line.Substring(eq + 1).Trim();
                    if (key.Length == 0) continue;
                    var def = new ConfigDefinition(section, key);
                    if (m_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                    else m_orphans[def] = value;
                }
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            lock (m_lock)
            {
                var dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var sb = new StringBuilder();
                if (m_owner != null)
                {
                    sb.Append("## Settings file was created by plugin ").Append(m_owner.Name).Append(" v").Append(m_owner.Version).Append('\n');
                    sb.Append("## Plugin GUID: ").Append(m_owner.GUID).Append('\n').Append('\n');
                }
                var all = m_entries.Select(e => new { e.Key, Entry = e.Value, Value = e.Value.GetSerializedValue() })
                    .Concat(m_orphans.Select(o => new { o.Key, Entry = (ConfigEntryBase)null, o.Value }));
                foreach (var group in all.GroupBy(x => x.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    sb.Append('[').Append(group.Key).Append("]\n\n");
                    foreach (var item in group)
                    {
                        if (item.Entry != null && GenerateSettingDescriptions) item.Entry.WriteDescription(sb);
                        sb.Append(item.Key.Key).Append(" = ").Append(item.Value).Append("\n\n");
                    }
                }
                File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
            if (SaveOnConfigSet) Save();
        }
    }

    // Text form of config values: invariant-culture numbers, lower-case booleans, enums by name, escaped strings.
    public static class TomlTypeConverter
    {
        static readonly Type[] s_numeric = { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) };
        /// <summary>
        /// Only strings, booleans, enums and the built-in numeric types convert here, unlike
        /// BepInEx, which also converts Unity's Color, Vector2, Vector3, Vector4 and Quaternion and
        /// takes extra converters through AddConverter, so binding those types throws in this stub.
        /// </summary>
        public static bool CanConvert(Type type) => type == typeof(string) || type == typeof(bool) || type.IsEnum || s_numeric.Contains(type);

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string)) return Escape((string)value ?? "");
            if (valueType == typeof(bool)) return ((bool)value).ToString().ToLowerInvariant();
            if (valueType.IsEnum) return value.ToString();
            if (value is float f) return f.ToString("R", CultureInfo.InvariantCulture);
            if (value is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (value is IFormattable fm) return fm.ToString(null, CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"Cannot convert from type {valueType}");
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return Unescape(value);
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (s_numeric.Contains(valueType)) return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"Cannot convert to type {valueType}");
        }

        /// <summary>
        /// Only backslash, newline, carriage return, tab and double quote are escaped here, unlike
        /// BepInEx, which also escapes other control characters and the single quote.
        /// </summary>
        static string Escape(string s) => s.Replace("\\", @"\\").Replace("\n", @"\n").Replace("\r", @"\r").Replace("\t", @"\t").Replace("\"", "\\\"");
        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c);
            }
            return sb.ToString();
        }
    }
}
