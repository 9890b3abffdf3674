using System;

namespace Silver.Configuration.ExactOnline
{
    public class ExactOnlineCatalog
    {
        public ExactOnlineEndpoint Find(string dataSourceName)
        {
            throw new NotImplementedException();
        }
        public static ExactOnlineCatalog Current { get; set; }
    }
}
