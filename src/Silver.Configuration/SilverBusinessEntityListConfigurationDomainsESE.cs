
/*
 * Holds one query extensions object, created at construction and replaceable.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomainsESE
    {
        public ESE.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new ESE.BusinessEntityListQueryExtensions();
    }
}
