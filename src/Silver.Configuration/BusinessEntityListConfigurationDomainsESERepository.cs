
/*
 * Wraps the ESERepository query extensions for a list; a new instance already holds one.
 */
namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomainsESERepository
    {
        public ESERepository.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new ESERepository.BusinessEntityListQueryExtensions();
    }
}
