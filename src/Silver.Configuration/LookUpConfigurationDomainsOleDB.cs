
/*
 * Describes an OleDB lookup source: connection string and type, schema and table, the key column
 * and its data type, the display column and its alias, and query extensions, which start null.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsOleDB
    {
        public string ConnectionString { get; set; } = "";
        public string DataKeyColumnName { get; set; } = "";
        public string DataKeyDataType { get; set; } = "";
        public string DataTableName { get; set; } = "";
        public string DisplayDataColumnAlias { get; set; } = "";
        public string DisplayDataColumnName { get; set; } = "";
        public string OleDBType { get; set; } = "";
        public LookUpQueryExtensions QueryExtensions { get; set; }
        public string Schema { get; set; } = "";
    }
}
