
/*
 * Holds a connection string and OleDB type for this domain.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsESCRepository
    {
        public string ConnectionString { get; set; } = "";
        public string OleDBType { get; set; } = "";
    }
}
