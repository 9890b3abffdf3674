using System.Collections.Generic;

namespace Silver.Configuration.ExactOnline
{
    public class ExactOnlineCatalog
    {
        public static ExactOnlineCatalog Current { get; set; } = new ExactOnlineCatalog();

        public List<ExactOnlineEndpoint> Endpoints { get; set; } = new List<ExactOnlineEndpoint>();

        /// <summary>
        /// The endpoint with this name, or null when the catalog has none.
        /// </summary>
        public ExactOnlineEndpoint Find(string dataSourceName)
        {
            return Endpoints.Find(endpoint => endpoint.Name == dataSourceName);
        }
    }
}
