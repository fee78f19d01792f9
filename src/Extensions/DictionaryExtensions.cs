/*
 * Sets a key to a value, adding it when absent and replacing the entry only when the stored value
 * differs by Equals, so an equal value leaves the dictionary untouched.
 */
namespace Gartetro.Native.Extensions;

public static class DictionaryExtensions
{
    public static void TryAddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.TryGetValue(key, out TValue outValue))
        {
            if (!Equals(outValue, value))
            {
                dictionary.Remove(key);
                dictionary.Add(key, value);
            }
        }
        else
        {
            // The key is absent here, so this Remove changes nothing and the Add always succeeds.
            dictionary.Remove(key);
            dictionary.Add(key, value);
        }
    }
}
