
/*
 * Describes an OleDB base entity by alias, connection string, schema, table name, identifier and
 * type, each a string that starts empty.
 */
namespace Silver.Configuration
{
    public class OleDBBaseEntityConfiguration
    {
        public string Alias { get; set; } = "";
        public string ConnectionString { get; set; } = "";
        public string DataTableName { get; set; } = "";
        public string OleDBIdentifier { get; set; } = "";
        public string Schema { get; set; } = "";
        public string Type { get; set; } = "";
    }
}
