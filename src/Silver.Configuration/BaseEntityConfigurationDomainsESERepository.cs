
/*
 * ESE repository settings: table, identifier, OleDB connection string and service address, each
 * empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomainsESERepository
    {
        public string DataTableName { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string OleDBConnectionString { get; set; } = "";
        public string ServiceAddress { get; set; } = "";
    }
}
