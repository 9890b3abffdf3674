/*
 * A base path and an ordered list of name-value parameters, both empty at the start.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class UrlConstruction
    {
        public string BasePath { get; set; } = "";
        public List<UrlConstructionParameter> Parameters { get; set; } = new List<UrlConstructionParameter>();
    }
}
