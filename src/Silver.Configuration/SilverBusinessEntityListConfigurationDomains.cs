using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomains
    {
        public SilverBusinessEntityListConfigurationDomainsESE ESE { get; set; } = new SilverBusinessEntityListConfigurationDomainsESE();
        public SilverBusinessEntityListConfigurationDomainsESERepository ESERepository { get; set; }
        public SilverBusinessEntityListConfigurationDomainsOData OData { get; set; } = new SilverBusinessEntityListConfigurationDomainsOData();
        public SilverBusinessEntityListConfigurationDomainsOleDB OleDB { get; set; } = new SilverBusinessEntityListConfigurationDomainsOleDB();

        /// <summary>
        /// The order-by appends of the OleDB, ESE and OData query extensions, in that order.
        /// </summary>
        [XmlIgnore]
        public List<IBusinessEntityListQueryExtensionsOrderByAppend> QueryExtensionsOrderByAppends
        {
            get
            {
                List<IBusinessEntityListQueryExtensionsOrderByAppend> appends = new List<IBusinessEntityListQueryExtensionsOrderByAppend>();
                if (OleDB?.QueryExtensions?.OrderBy != null)
                {
                    appends.AddRange(OleDB.QueryExtensions.OrderBy.Appends);
                }
                if (ESE?.QueryExtensions?.OrderBy != null)
                {
                    appends.AddRange(ESE.QueryExtensions.OrderBy.Appends);
                }
                if (OData?.QueryExtensions?.OrderBy != null)
                {
                    appends.AddRange(OData.QueryExtensions.OrderBy.Appends);
                }
                return appends;
            }
        }
    }
}
