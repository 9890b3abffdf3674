using System;

namespace Silver.Cache
{
    public class SilverDataObjectCache
    {
        public void Add(SilverDataObjectCacheItem silverDataObjectCacheItem)
        {
            throw new NotImplementedException();
        }
        public bool Contains(string baseQuery, string key)
        {
            throw new NotImplementedException();
        }
        public SilverDataObjectCacheItem Get(string sql)
        {
            throw new NotImplementedException();
        }
        public SilverDataObjectCacheItem GetItem(string v, string valueToString)
        {
            throw new NotImplementedException();
        }
    }
}
