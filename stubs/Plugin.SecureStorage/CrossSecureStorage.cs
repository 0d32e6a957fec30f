// Stand-in for the unserved package Plugin.SecureStorage: the secure key/value store the data
// layer keeps tokens in, kept in memory for the run.
using System.Collections.Concurrent;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool DeleteKey(string key);
    }
}

namespace Plugin.SecureStorage
{
    using Plugin.SecureStorage.Abstractions;

    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new InMemorySecureStorage();

        /// <summary>
        /// Unlike this, the plugin keeps values across runs, in the platform keystore.
        /// </summary>
        private class InMemorySecureStorage : ISecureStorage
        {
            private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

            public string GetValue(string key, string defaultValue = null)
            {
                return _values.TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool SetValue(string key, string value)
            {
                _values[key] = value;
                return true;
            }

            public bool DeleteKey(string key)
            {
                return _values.TryRemove(key, out _);
            }
        }
    }
}
