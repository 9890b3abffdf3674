using System;

namespace Silver.Cache
{
    public class SilverDataObjectCacheController
    {
        public SilverDataObjectCache GetCache(string mainDomainIdentifier)
        {
            throw new NotImplementedException();
        }
    }
}
