/*
 * A lock-free copy-on-write map: lookups read the current dictionary directly, and GetOrAdd
 * publishes a copy holding the new entry by compare-and-swap, retrying on a lost race.
 */
using System.Collections.Generic;
using System.Threading;

namespace System.Collections.Concurrent
{
    internal sealed class ConcurrentDictionary<TKey, TValue>
    {
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            Dictionary<TKey, TValue> localDictionary = _dictionary;
            if (!localDictionary.TryGetValue(key, out TValue value))
            {
                // The factory may run on several threads for one key, but only one result is
                // stored.
                value = valueFactory(key);
                while (true)
                {
                    // After a failed swap, localDictionary holds the winning dictionary, which may
                    // already contain the key.
                    if (localDictionary.TryGetValue(key, out TValue existingValue))
                    {
                        value = existingValue;
                        break;
                    }
                    Dictionary<TKey, TValue> currentDictionary = localDictionary;
                    localDictionary = new Dictionary<TKey, TValue>(localDictionary, localDictionary.Comparer)
                        { { key, value } };
                    // CompareExchange returns the previous field value, so equality means our copy
                    // was published.
                    if ((localDictionary = Interlocked.CompareExchange(ref _dictionary, localDictionary,
                                currentDictionary)) == currentDictionary)
                        break;
                }
            }
            return value;
        }

        private Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
    }
}
