/*
 * Root settings: a list of solutions that starts empty, three user database strings that default
 * to empty, and a static property for one shared instance, which is null until assigned.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class SilverApplicationConfiguration
    {
        public List<SilverSolutionConfiguration> Solutions { get; set; } = new List<SilverSolutionConfiguration>();
        public static SilverApplicationConfiguration StaticApplicationConfiguration { get; set; }
        public string UserDatabaseConnectionString { get; set; } = "";
        public string UserDatabaseIdentifier { get; set; } = "";
        public string UserDatabaseOleDBType { get; set; } = "";
    }
}
