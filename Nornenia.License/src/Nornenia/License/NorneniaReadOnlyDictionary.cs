/*
 * Wraps an existing dictionary: lookups, counts and enumeration pass straight to it, and every
 * writing member throws NotSupportedException. The wrapped dictionary is held by reference, not
 * copied, so changes made to it elsewhere show through this wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Nornenia.License
{
    /// <summary>
    /// Dictionary of licence data that callers can read but not change.
    /// </summary>
    public class NorneniaReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> items;

        public NorneniaReadOnlyDictionary(IDictionary<TKey, TValue> items)
        {
            this.items = items;
        }

        public TValue this[TKey key]
        {
            // A missing key fails as it does in the wrapped dictionary; TryGetValue avoids that.
            get { return items[key]; }
            set { throw ReadOnly(); }
        }

        public ICollection<TKey> Keys { get { return items.Keys; } }
        public ICollection<TValue> Values { get { return items.Values; } }
        public int Count { get { return items.Count; } }
        /// <summary>
        /// Reports true whatever the wrapped dictionary allows, since no write passes through here.
        /// </summary>
        public bool IsReadOnly { get { return true; } }

        public bool ContainsKey(TKey key) { return items.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return items.TryGetValue(key, out value); }
        public bool Contains(KeyValuePair<TKey, TValue> item) { return items.Contains(item); }
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        public void Add(TKey key, TValue value) { throw ReadOnly(); }
        public void Add(KeyValuePair<TKey, TValue> item) { throw ReadOnly(); }
        public bool Remove(TKey key) { throw ReadOnly(); }
        public bool Remove(KeyValuePair<TKey, TValue> item) { throw ReadOnly(); }
        public void Clear() { throw ReadOnly(); }

        /// <summary>
        /// Returns the exception instead of throwing it, so members such as Remove can write throw
        /// ReadOnly() and need no return value.
        /// </summary>
        private static NotSupportedException ReadOnly()
        {
            return new NotSupportedException("The licence data is read-only.");
        }
    }
}
