
/*
 * Holds the OleDB connection string for a business object.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainOleDB
    {
        public string ConnectionString { get; set; } = "";
    }
}
