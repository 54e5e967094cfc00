// 替身（stand-in）：ServerSync 配置同步库。不是真品，只有本插件调用到的成员。
// 本进程既是服务器也是客户端：同步值就是本机的值，赋值即生效并触发事件。
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        private readonly Dictionary<ConfigEntryBase, object> _entries = new Dictionary<ConfigEntryBase, object>();
        private readonly HashSet<string> _customValues = new HashSet<string>();

        /// <summary>
        /// The name is ignored here. ServerSync's ConfigSync keeps it to tell which mod's settings
        /// a synchronization belongs to.
        /// </summary>
        public ConfigSync(string name)
        {
        }

        public string DisplayName { get; set; }

        public string CurrentVersion { get; set; }

        public string MinimumRequiredVersion { get; set; }

        // 锁定项本身也随服务器同步。
        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible =>
            AddConfigEntry(lockingConfig);

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (_entries.TryGetValue(configEntry, out object existing))
                return (SyncedConfigEntry<T>)existing;
            var synced = new SyncedConfigEntry<T>();
            _entries[configEntry] = synced;
            return synced;
        }

        internal void AddCustomValue(string identifier)
        {
            if (!_customValues.Add(identifier))
                throw new InvalidOperationException($"Duplicate custom synced value identifier \"{identifier}\"");
        }
    }

    public class SyncedConfigEntry<T>
    {
        internal SyncedConfigEntry()
        {
        }

        /// <summary>
        /// Setting this changes nothing in this stub. In ServerSync, false leaves the entry local
        /// to each client instead of taking the server's value.
        /// </summary>
        public bool SynchronizedConfig { get; set; } = true;
    }

    public class CustomSyncedValue<T>
    {
        public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default)
        {
            configSync.AddCustomValue(identifier);
            Value = value;
        }

        public T Value { get; private set; }

        public event Action ValueChanged;

        // 值有变化时赋值并触发 ValueChanged。
        public void AssignLocalValue(T value)
        {
            if (EqualityComparer<T>.Default.Equals(Value, value)) return;
            Value = value;
            ValueChanged?.Invoke();
        }
    }
}
