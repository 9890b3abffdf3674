
/*
 * Holds an OleDB connection string, OleDB type and schema for ESE lookups.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsESE
    {
        public string OleDBConnectionString { get; set; } = "";
        public string OleDBType { get; set; } = "";
        public string Schema { get; set; } = "";
    }
}
