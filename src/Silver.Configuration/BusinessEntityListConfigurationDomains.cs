using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomains
    {
        public BusinessEntityListConfigurationDomainsESE ESE { get; set; } = new BusinessEntityListConfigurationDomainsESE();
        public BusinessEntityListConfigurationDomainsESERepository ESERepository { get; set; } = new BusinessEntityListConfigurationDomainsESERepository();
        public List<LookUpConfiguration> InLookUpConfigurations { get; set; } = new List<LookUpConfiguration>();
        public BusinessEntityListConfigurationDomainsOData OData { get; set; } = new BusinessEntityListConfigurationDomainsOData();
        public BusinessEntityListConfigurationDomainsOleDB OleDB { get; set; } = new BusinessEntityListConfigurationDomainsOleDB();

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
