
/*
 * Describes a lookup's data source: its name and identifier, key and display-code columns with
 * their data types, and the display column and its alias. It also holds a CalculatedDisplayData
 * string, a UseCalculatedDisplayData flag that starts false, and query extensions created up
 * front.
 */
namespace Silver.Configuration
{
    public class LookUpDomainBase
    {
        public string CalculatedDisplayData { get; set; } = "";
        public string DataKeyColumnName { get; set; } = "";
        public string DataKeyDataType { get; set; } = "";
        public string DataSourceName { get; set; } = "";
        public string DisplayCodeColumnName { get; set; } = "";
        public string DisplayCodeDataType { get; set; } = "";
        public string DisplayDataColumnAlias { get; set; } = "";
        public string DisplayDataColumnName { get; set; } = "";
        public string Identifier { get; set; } = "";
        public LookUpQueryExtensions QueryExtensions { get; set; } = new LookUpQueryExtensions();
        public bool UseCalculatedDisplayData { get; set; }
    }
}
