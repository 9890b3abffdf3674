/*
 * Exact Online property settings: path segments in a list that starts empty, and an IsAttribute
 * flag that starts false.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomainsExactOnline
    {
        public bool IsAttribute { get; set; }
        public List<string> XPathSegments { get; set; } = new List<string>();
    }
}
