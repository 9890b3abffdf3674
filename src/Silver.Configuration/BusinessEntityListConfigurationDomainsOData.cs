
/*
 * Wraps the OData query extensions for a list; a new instance already holds one.
 */
namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomainsOData
    {
        public OData.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new OData.BusinessEntityListQueryExtensions();
    }
}
