
/*
 * Wraps the OleDB query extensions for a list; a new instance already holds one.
 */
namespace Silver.Configuration
{
    public class BusinessEntityListConfigurationDomainsOleDB
    {
        public OleDB.BusinessEntityListQueryExtensions QueryExtensions { get; set; } = new OleDB.BusinessEntityListQueryExtensions();
    }
}
