using System.Collections.Generic;

namespace Silver.Cache
{
    public class SilverDataObjectCacheItem
    {
        public SilverDataObjectCacheItem(string sql, object data)
        {
        }
        public SilverDataObjectCacheItem(string sql, string data, List<Dictionary<string, object>> odataReturnList)
        {
        }
        public object Data { get; set; }
    }
}
