/*
 * Groups the query extension settings of one list by source and merges their order-by appends.
 * OleDB, ESE and OData start as new objects. ESERepository stays null until set and has no part in
 * the merge. XmlSerializer skips the merged list, which is rebuilt on each get.
 */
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
                // If any level of a chain is missing, the null-conditional chain passes null to
                // Gather instead of throwing.
                return BusinessEntityListConfigurationDomains.Gather(OleDB?.QueryExtensions?.OrderBy?.Appends, ESE?.QueryExtensions?.OrderBy?.Appends, OData?.QueryExtensions?.OrderBy?.Appends);
            }
        }
    }
}
