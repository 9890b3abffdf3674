using Silver.BusinessEntities;
using System;
using Silver.Cache.Interfaces;

namespace Silver.Cache
{
    public class DataFetchStrategyCache
    {
        public void Add(string v, DataFetchStrategy result)
        {
            throw new NotImplementedException();
        }
        public ICacheable Get(string v)
        {
            throw new NotImplementedException();
        }
        public static DataFetchStrategyCache GetCache(string solutionName)
        {
            throw new NotImplementedException();
        }
    }
}
