/*
 * One catalog endpoint; ExactOnlineCatalog.Find matches it by exact, case-sensitive Name.
 */
using System.Collections.Generic;

namespace Silver.Configuration.ExactOnline
{
    public class ExactOnlineEndpoint
    {
        public List<string> Methods { get; set; } = new List<string>();
        public string Name { get; set; } = "";
    }
}
