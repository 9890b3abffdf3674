using System.Collections.Generic;

namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomains
    {
        public SilverBusinessEntityListConfigurationDomainsESE ESE { get; set; }
        public SilverBusinessEntityListConfigurationDomainsESERepository ESERepository { get; set; }
        public SilverBusinessEntityListConfigurationDomainsOData OData { get; set; }
        public SilverBusinessEntityListConfigurationDomainsOleDB OleDB { get; set; }
        public List<IBusinessEntityListQueryExtensionsOrderByAppend> QueryExtensionsOrderByAppends { get; set; } = new List<IBusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
