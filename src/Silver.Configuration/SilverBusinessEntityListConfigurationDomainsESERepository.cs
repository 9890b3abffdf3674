
/*
 * Holds one query extensions object, which is null until assigned.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomainsESERepository
    {
        public ESERepository.BusinessEntityListQueryExtensions QueryExtensions { get; set; }
    }
}
