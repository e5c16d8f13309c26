/*
 * Static helpers that build dictionaries from key/value sequences, invert them, and wrap two
 * values as a pair or key/value entry; the params overload of CreateDict routes through the
 * sequence overload.
 */
using System.Collections.Generic;

namespace Privitix.Collections
{
    public static class Factory
    {
        public static Dictionary<K, V> CreateDict<K, V>(IEnumerable<KeyValuePair<K, V>> data)
        {
            Dictionary<K, V> result = new Dictionary<K, V>();
            foreach (KeyValuePair<K, V> kvp in data)
            {
                // Add is used instead of the indexer, so a repeated key throws ArgumentException
                // rather than keeping the last value.
                result.Add(kvp.Key, kvp.Value);
            }
            return result;
        }

        public static Dictionary<K, V> CreateDict<K, V>(params KeyValuePair<K, V>[] data)
        {
            return CreateDict<K, V>(View.Literal<KeyValuePair<K, V>>(data));
        }

        public static Dictionary<V, K> InvertDictionary<K, V>(IEnumerable<KeyValuePair<K, V>> dictionary)
        {
            Dictionary<V, K> result = new Dictionary<V, K>();
            foreach (KeyValuePair<K, V> kvp in dictionary)
            {
                // Values become keys, so two entries sharing a value throw here, e.g. {a:1, b:1}
                // fails at b.
                result.Add(kvp.Value, kvp.Key);
            }

            return result;
        }

        public static Pair<T0, T1> MakePair<T0,T1>(T0 a, T1 b)
        {
            return new Pair<T0, T1>(a, b);
        }

        public static KeyValuePair<K,V> MakeKeyValue<K, V>(K key, V value)
        {
            return new KeyValuePair<K, V>(key, value);
        }
    }
}
