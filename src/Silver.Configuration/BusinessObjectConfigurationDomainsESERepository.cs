
/*
 * Holds the same file name and server address as the ESCRepository settings, plus an OleDB
 * connection string.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainsESERepository
    {
        public string OleDBConnectionString { get; set; } = "";
        public string SilverBusinessControllerConfigurationFileName { get; set; } = "";
        public string SilverConfigurationServerAddress { get; set; } = "";
    }
}
