using System.Collections.Concurrent;

namespace Silver.Cache
{
    /// <summary>
    /// The cached query results of one domain.
    /// </summary>
    public class SilverDataObjectCache
    {
        private readonly ConcurrentDictionary<(string, string), SilverDataObjectCacheItem> items = new ConcurrentDictionary<(string, string), SilverDataObjectCacheItem>();

        /// <summary>
        /// Replaces an item with the same key.
        /// </summary>
        public void Add(SilverDataObjectCacheItem silverDataObjectCacheItem)
        {
            items[silverDataObjectCacheItem.Key] = silverDataObjectCacheItem;
        }

        public bool Contains(string baseQuery, string key)
        {
            return items.ContainsKey((baseQuery, key));
        }

        /// <summary>
        /// The item added for this query, or null.
        /// </summary>
        public SilverDataObjectCacheItem Get(string sql)
        {
            return GetItem(sql, null);
        }

        /// <summary>
        /// The item added for this key under this base query, or null.
        /// </summary>
        public SilverDataObjectCacheItem GetItem(string v, string valueToString)
        {
            items.TryGetValue((v, valueToString), out SilverDataObjectCacheItem item);
            return item;
        }
    }
}
