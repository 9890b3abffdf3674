
/*
 * Wraps the ESE query extensions for a list; a new instance already holds one.
 */
namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomainsESE
    {
        public ESE.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new ESE.BusinessEntityListQueryExtensions();
    }
}
