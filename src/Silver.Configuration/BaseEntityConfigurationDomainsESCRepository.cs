
/*
 * Table name, identifier and service address for the ESC repository, each empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomainsESCRepository
    {
        public string DataTableName { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string ServiceAddress { get; set; } = "";
    }
}
