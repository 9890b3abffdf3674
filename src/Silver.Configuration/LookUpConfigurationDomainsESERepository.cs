
/*
 * Holds a connection string and OleDB type, like the ESCRepository settings.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsESERepository
    {
        public string ConnectionString { get; set; } = "";
        public string OleDBType { get; set; } = "";
    }
}
