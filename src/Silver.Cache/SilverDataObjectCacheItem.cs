using System.Collections.Generic;

namespace Silver.Cache
{
    /// <summary>
    /// A query result kept under its query; a single record read by key is kept under the base
    /// query plus that key.
    /// </summary>
    public class SilverDataObjectCacheItem
    {
        public SilverDataObjectCacheItem(string sql, object data)
        {
            Key = (sql, null);
            Data = data;
        }

        /// <summary>
        /// The rows read for one key under a base query.
        /// </summary>
        public SilverDataObjectCacheItem(string sql, string data, List<Dictionary<string, object>> odataReturnList)
        {
            Key = (sql, data);
            Data = odataReturnList;
        }

        public object Data { get; }

        internal (string Query, string ItemKey) Key { get; }
    }
}
