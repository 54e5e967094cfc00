// 替身（stand-in）：BepInEx 的配置文件 ConfigFile。不是真品，只有本插件调用到的成员。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    // 文本格式：[分节] 下每项一行「键 = 值」，前面是以 ## / # 开头的说明注释。
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly object _ioLock = new object();
        private readonly BepInPlugin _owner;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // 文件里有、但还没有 Bind 的值，Bind 时取用，Save 时原样写回。
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private bool _reloading;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin owner)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            _owner = owner;
            if (File.Exists(ConfigFilePath))
                Reload();
            else if (saveOnInit)
                Save();
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
            var definition = new ConfigDefinition(section, key);
            lock (_ioLock)
            {
                // A key bound again with another type throws InvalidOperationException here;
                // BepInEx casts the existing entry, so the same mistake surfaces as an
                // InvalidCastException.
                if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
                    return existing as ConfigEntry<T>
                        ?? throw new InvalidOperationException($"{definition} is already bound as {existing.SettingType}");

                var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                _entries[definition] = entry;
                if (_orphans.Remove(definition, out string text))
                    TrySetSerialized(entry, text);
                if (SaveOnConfigSet)
                    Save();
                return entry;
            }
        }

        public void Save()
        {
            lock (_ioLock)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                File.WriteAllText(ConfigFilePath, Render(), new UTF8Encoding(false));
            }
        }

        public void Reload()
        {
            lock (_ioLock)
            {
                Dictionary<ConfigDefinition, string> values = Parse(File.ReadAllLines(ConfigFilePath));
                bool wasReloading = _reloading;
                _reloading = true;
                try
                {
                    _orphans.Clear();
                    foreach (KeyValuePair<ConfigDefinition, string> pair in values)
                    {
                        if (_entries.TryGetValue(pair.Key, out ConfigEntryBase entry))
                            TrySetSerialized(entry, pair.Value);
                        else
                            _orphans[pair.Key] = pair.Value;
                    }
                }
                finally
                {
                    _reloading = wasReloading;
                }
            }
        }

        // 配置项的值改变后调用：开着 SaveOnConfigSet 时写盘（重载过程中不写）。
        internal void OnEntryChanged()
        {
            if (SaveOnConfigSet && !_reloading)
                Save();
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> snapshot;
            lock (_ioLock) snapshot = _entries.ToList();
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static void TrySetSerialized(ConfigEntryBase entry, string text)
        {
            try
            {
                entry.SetSerializedValue(text);
            }
            catch (Exception e)
            {
                // 文件里的值读不懂时保留当前值。
                Logging.Logger.CreateLogSource("Config").LogWarning($"{entry.Definition}: cannot read value \"{text}\" ({e.Message})");
            }
        }

        private string Render()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                text.AppendLine($"## Plugin GUID: {_owner.GUID}");
                text.AppendLine();
            }

            var sections = new List<string>();
            // Sections come out in the order they are first seen, bound entries before orphans;
            // BepInEx writes the sections sorted by name.
            foreach (ConfigDefinition definition in _entries.Keys.Concat(_orphans.Keys))
            {
                if (!sections.Contains(definition.Section))
                    sections.Add(definition.Section);
            }

            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Definition.Section == section))
                {
                    // An empty description still writes a bare "## " line here; BepInEx leaves the
                    // description line out when the text is empty.
                    foreach (string line in entry.Description.Description.Split('\n'))
                        text.AppendLine("## " + line.TrimEnd('\r'));
                    text.AppendLine($"# Setting type: {entry.SettingType.Name}");
                    text.AppendLine($"# Default value: {TomlTypeConverter.Serialize(entry.DefaultValue, entry.SettingType)}");
                    if (entry.Description.AcceptableValues != null)
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    else if (entry.SettingType.IsEnum)
                        text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                    text.AppendLine();
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in _orphans.Where(o => o.Key.Section == section))
                {
                    text.AppendLine($"{orphan.Key.Key} = {orphan.Value}");
                    text.AppendLine();
                }
            }
            return text.ToString();
        }

        private static Dictionary<ConfigDefinition, string> Parse(string[] lines)
        {
            var values = new Dictionary<ConfigDefinition, string>();
            // Because section starts as null, key lines above the first [header] are dropped;
            // BepInEx starts with an empty section name and keeps such values under it.
            string section = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (split <= 0 || section == null)
                    continue;
                values[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
            return values;
        }
    }
}
