// Stand-in for Java.Security and Java.Security.Spec (Java runtime of Xamarin.Android): key stores (entries in memory for the app's process) and keys.
namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
    }

    /// <summary>A store of keys by alias; every instance of one type sees the same entries.</summary>
    public sealed class KeyStore : Java.Lang.Object
    {
        static readonly Dictionary<string, Dictionary<string, IKey>> _stores = [];
        readonly Dictionary<string, IKey> _entries;

        KeyStore(Dictionary<string, IKey> entries) => _entries = entries;

        public static KeyStore GetInstance(string type)
        {
            lock (_stores)
                return new KeyStore(_stores.TryGetValue(type, out var entries) ? entries : _stores[type] = []);
        }

        /// <summary>The Android keystore takes no stream: its entries are the device's.</summary>
        public void Load(ILoadStoreParameter param) { }

        public IKey GetKey(string alias, char[] password) { lock (_entries) return _entries.GetValueOrDefault(alias); }
        public void DeleteEntry(string alias) { lock (_entries) _entries.Remove(alias); }
        internal void SetEntry(string alias, IKey key) { lock (_entries) _entries[alias] = key; }

        public interface ILoadStoreParameter { }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}
