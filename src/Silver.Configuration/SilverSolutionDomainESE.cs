
/*
 * An identifier with an OleDB connection string and type, all empty by default.
 */
namespace Silver.Configuration
{
    public class SilverSolutionDomainESE
    {
        public string Identifier { get; set; } = "";
        public string OleDBConnectionString { get; set; } = "";
        public string OleDBType { get; set; } = "";
    }
}
