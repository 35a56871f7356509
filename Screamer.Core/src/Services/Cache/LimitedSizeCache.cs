/*
 * Keeps at most a fixed number of key-value pairs in arrival order and evicts the oldest first.
 * Lookups scan the whole queue, comparing keys with Equals.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Screamer.Core.Services.Cache
{
    public class LimitedSizeCache<TKey, TValue> where TKey : class where TValue : class
    {
        private readonly int _maxItems;
        private readonly ConcurrentQueue<KeyValuePair<TKey, TValue>> _queue;

        public LimitedSizeCache(int maxItems)
        {
            _maxItems = maxItems;
            _queue = new ConcurrentQueue<KeyValuePair<TKey, TValue>>();
        }

        public void Put(TKey key, TValue value)
        {
            Guard.IsNotNull(key, nameof(key));

            // A null value is silently dropped rather than stored.
            if (value == null)
            {
                return;
            }

            // An existing key is not replaced. A second Put adds another entry, and Get keeps
            // returning the older value until that entry is evicted.
            _queue.Enqueue(new KeyValuePair<TKey, TValue>(key, value));
            while (_queue.Count > _maxItems)
            {
                _queue.TryDequeue(out _);
            }
        }

        public bool Contains(TKey key)
        {
            Guard.IsNotNull(key, nameof(key));

            return _queue.Any((c) => c.Key.Equals(key));
        }

        public TValue Get(TKey key)
        {
            Guard.IsNotNull(key, nameof(key));

            return Contains(key) ? _queue.First((c) => c.Key.Equals(key)).Value : null;
        }
    }
}
