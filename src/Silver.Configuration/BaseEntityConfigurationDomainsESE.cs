
/*
 * ESE settings: alias, table, identifier and schema, plus an OleDB connection string and type;
 * each starts as an empty string.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomainsESE
    {
        public string Alias { get; set; } = "";
        public string DataTableName { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string OleDBConnectionString { get; set; } = "";
        public string OleDBType { get; set; } = "";
        public string Schema { get; set; } = "";
    }
}
