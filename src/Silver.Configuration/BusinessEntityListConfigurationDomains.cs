using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomains
    {
        public BusinessEntityListConfigurationDomainsESE ESE { get; set; }
        public BusinessEntityListConfigurationDomainsESERepository ESERepository { get; set; }
        public List<LookUpConfiguration> InLookUpConfigurations { get; set; } = new List<LookUpConfiguration>();
        public BusinessEntityListConfigurationDomainsOData OData { get; set; }
        public BusinessEntityListConfigurationDomainsOleDB OleDB { get; set; }
        public List<IBusinessEntityListQueryExtensionsOrderByAppend> QueryExtensionsOrderByAppends { get; set; } = new List<IBusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
