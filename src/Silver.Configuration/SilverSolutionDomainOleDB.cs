
/*
 * An identifier with a connection string and OleDB type, all empty by default.
 */
namespace Silver.Configuration
{
    public class SilverSolutionDomainOleDB
    {
        public string ConnectionString { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string OleDBType { get; set; } = "";
    }
}
