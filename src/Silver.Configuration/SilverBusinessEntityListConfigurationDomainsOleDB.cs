
/*
 * Holds one query extensions object, created at construction and replaceable.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfigurationDomainsOleDB
    {
        public OleDB.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new OleDB.BusinessEntityListQueryExtensions();
    }
}
