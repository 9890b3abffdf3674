using System.Collections.Concurrent;

namespace Silver.Cache
{
    /// <summary>
    /// One SilverDataObjectCache per domain identifier, created on first use.
    /// </summary>
    public class SilverDataObjectCacheController
    {
        private readonly ConcurrentDictionary<string, SilverDataObjectCache> caches = new ConcurrentDictionary<string, SilverDataObjectCache>();

        public SilverDataObjectCache GetCache(string mainDomainIdentifier)
        {
            return caches.GetOrAdd(mainDomainIdentifier ?? "", identifier => new SilverDataObjectCache());
        }
    }
}
