/*
 * Wraps a Dictionary and forwards every IDictionary member to it. Nothing here raises a change
 * notice.
 */
using System.Collections;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
            // The setter adds a missing key or overwrites an existing one; the getter throws
            // KeyNotFoundException for a missing key.
            set { dictionary[key] = value; }
        }

        public ICollection<TKey> Keys { get { return dictionary.Keys; } }

        public ICollection<TValue> Values { get { return dictionary.Values; } }

        public int Count { get { return dictionary.Count; } }

        /// <summary>
        /// Always false: every mutating member is usable.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            // Throws ArgumentException on a duplicate key, unlike the indexer.
            dictionary.Add(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            dictionary.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            dictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Goes through the ICollection interface, so both key and value must match, the value
            // by its default comparer.
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(TKey key)
        {
            return dictionary.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes the key only when the stored value also equals item.Value.
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Returns the Dictionary's enumerator, which throws if the dictionary changes during
            // enumeration.
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
