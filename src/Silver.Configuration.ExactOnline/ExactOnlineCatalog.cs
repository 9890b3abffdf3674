using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Silver.Configuration.ExactOnline
{
    public class ExactOnlineCatalog
    {
        private static ExactOnlineCatalog current;

        /// <summary>
        /// The catalogue shipped with the library (ExactOnlineCatalog.xml beside the assembly), loaded on first use.
        /// </summary>
        public static ExactOnlineCatalog Current
        {
            get
            {
                if (current == null)
                {
                    string file = Path.Combine(Path.GetDirectoryName(typeof(ExactOnlineCatalog).Assembly.Location), "ExactOnlineCatalog.xml");
                    using (StreamReader reader = new StreamReader(file))
                    {
                        current = (ExactOnlineCatalog)new XmlSerializer(typeof(ExactOnlineCatalog)).Deserialize(reader);
                    }
                }
                return current;
            }
            set
            {
                current = value;
            }
        }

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
