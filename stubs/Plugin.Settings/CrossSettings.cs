// Stand-in for the unserved package Xam.Plugins.Settings: app settings that the data layer
// reads and writes, kept for the run.
using System;
using System.Collections.Concurrent;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new InMemorySettings();

        /// <summary>
        /// The plugin itself keeps these across runs, in shared preferences.
        /// </summary>
        private class InMemorySettings : ISettings
        {
            private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

            public T GetValueOrDefault<T>(string key, T defaultValue)
            {
                return _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
            }

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                _values[key] = value;
                return true;
            }
        }
    }
}
