/*
 * Describes a link as a base path, a target and a list of URL parameters, which starts empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingLabelNavigateUrl
    {
        public string BasePath { get; set; } = "";
        public List<UrlConstructionParameter> Parameters { get; set; } = new List<UrlConstructionParameter>();
        public string Target { get; set; } = "";
    }
}
