
/*
 * Holds one query extensions object, created at construction and replaceable.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomainsOData
    {
        public OData.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new OData.BusinessEntityListQueryExtensions();
    }
}
