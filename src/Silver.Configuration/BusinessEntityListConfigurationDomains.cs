/*
 * Holds the per-domain settings of a business entity list, namely query settings for four domains
 * plus a list of in-lookup configurations. QueryExtensionsOrderByAppends reads the order-by
 * appends of the OleDB, ESE and OData domains and passes them to Gather, which merges them into
 * one new list. The list is rebuilt on every get.
 */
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
                // Each null-conditional chain yields null when any link along it is missing, and
                // Gather skips nulls; if all three chains are null, the result is an empty list.
                return Gather(OleDB?.QueryExtensions?.OrderBy?.Appends, ESE?.QueryExtensions?.OrderBy?.Appends, OData?.QueryExtensions?.OrderBy?.Appends);
            }
        }

        /// <summary>
        /// The appends of the lists that are there, in the order given.
        /// </summary>
        internal static List<IBusinessEntityListQueryExtensionsOrderByAppend> Gather(params IEnumerable<IBusinessEntityListQueryExtensionsOrderByAppend>[] lists)
        {
            List<IBusinessEntityListQueryExtensionsOrderByAppend> appends = new List<IBusinessEntityListQueryExtensionsOrderByAppend>();
            foreach (IEnumerable<IBusinessEntityListQueryExtensionsOrderByAppend> list in lists)
            {
                // A null argument means that domain has no order-by appends, so it adds nothing.
                // For example, OleDB with two appends, ESE null and OData with one give three
                // items, the two OleDB appends first.
                if (list != null)
                {
                    appends.AddRange(list);
                }
            }
            return appends;
        }
    }
}
