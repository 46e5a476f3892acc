/*
 * A dictionary maps each key to its node in a linked list kept most recently used first. Lookups,
 * moves to the front and evictions from the tail therefore each take constant time.
 */
using System.Collections.Generic;

namespace ZSSTestApp.Data
{
    /// <summary>
    /// Keeps at most capacity entries; adding one more drops the entry read or set longest ago.
    /// </summary>
    class LeastRecentlyUsedCache<TKey, TValue>
    {
        private readonly int capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LeastRecentlyUsedCache(int _capacity)
        {
            capacity = _capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (nodes.TryGetValue(key, out var node))
            {
                order.Remove(node);
                order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public void Set(TKey key, TValue value)
        {
            // Replacing an existing key never evicts; only a new key at capacity drops the tail
            // first. For example, with capacity 2 and A then B set (order B, A), setting C removes
            // A, leaving C, B.
            if (nodes.TryGetValue(key, out var node))
            {
                order.Remove(node);
            }
            else if (nodes.Count >= capacity)
            {
                nodes.Remove(order.Last.Value.Key);
                order.RemoveLast();
            }
            // The dictionary is pointed at the new front node, because any old node for this key
            // was removed above.
            nodes[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
