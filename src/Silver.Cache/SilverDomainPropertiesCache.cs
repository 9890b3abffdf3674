using Silver.BusinessEntities;
using System;
using Silver.Cache.Interfaces;

namespace Silver.Cache
{
    public class SilverDomainPropertiesCache
    {
        public void Add(string identifier, SilverDomainPropertiesBase dpb)
        {
            throw new NotImplementedException();
        }
        public ICacheable Get(string identifier)
        {
            throw new NotImplementedException();
        }
        public static SilverDomainPropertiesCache GetCache(string solutionName)
        {
            throw new NotImplementedException();
        }
    }
}
