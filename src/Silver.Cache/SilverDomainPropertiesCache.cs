/*
 * Hands out one cache per solution name from a shared static map, creating it on first GetCache;
 * each cache maps domain identifiers to their items, and a null name or identifier is stored and
 * looked up as the empty string, so Add and Get agree.
 */
using System.Collections.Concurrent;
using Silver.BusinessEntities;
using Silver.Cache.Interfaces;

namespace Silver.Cache
{
    /// <summary>
    /// The domain properties of one solution, by domain identifier.
    /// </summary>
    public class SilverDomainPropertiesCache
    {
        /// <summary>
        /// Static, so every caller naming the same solution shares one instance for the life of the
        /// process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SilverDomainPropertiesCache> caches = new ConcurrentDictionary<string, SilverDomainPropertiesCache>();
        private readonly ConcurrentDictionary<string, ICacheable> items = new ConcurrentDictionary<string, ICacheable>();

        public void Add(string identifier, SilverDomainPropertiesBase dpb)
        {
            // Replaces any item already stored under this identifier.
            items[identifier ?? ""] = dpb;
        }

        /// <summary>
        /// The item added under this identifier, or null.
        /// </summary>
        public ICacheable Get(string identifier)
        {
            items.TryGetValue(identifier ?? "", out ICacheable item);
            return item;
        }

        public static SilverDomainPropertiesCache GetCache(string solutionName)
        {
            return caches.GetOrAdd(solutionName ?? "", name => new SilverDomainPropertiesCache());
        }
    }
}
