/*
 * Keeps one strategy store per solution name in a static dictionary shared by the whole process,
 * created on first request through GetCache. Add stores a DataFetchStrategy under a key, replacing
 * any earlier entry, and Get returns it typed as ICacheable, or null when the key is absent.
 */
using System.Collections.Concurrent;
using Silver.BusinessEntities;
using Silver.Cache.Interfaces;

namespace Silver.Cache
{
    /// <summary>
    /// The evaluated DataFetchStrategy objects of one solution.
    /// </summary>
    public class DataFetchStrategyCache
    {
        private static readonly ConcurrentDictionary<string, DataFetchStrategyCache> caches = new ConcurrentDictionary<string, DataFetchStrategyCache>();
        private readonly ConcurrentDictionary<string, ICacheable> items = new ConcurrentDictionary<string, ICacheable>();

        public void Add(string v, DataFetchStrategy result)
        {
            items[v] = result;
        }

        /// <summary>
        /// The item added under this key, or null.
        /// </summary>
        public ICacheable Get(string v)
        {
            items.TryGetValue(v, out ICacheable item);
            return item;
        }

        public static DataFetchStrategyCache GetCache(string solutionName)
        {
            // A null solution name shares the store of the empty name; under a race, GetOrAdd
            // still returns one instance per name.
            return caches.GetOrAdd(solutionName ?? "", name => new DataFetchStrategyCache());
        }
    }
}
