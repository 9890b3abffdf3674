/*
 * Holds the ordering terms appended to an OData list query; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.OData
{
    [XmlType("ODataBusinessEntityListQueryExtensionsOrderBy")]
    public class BusinessEntityListQueryExtensionsOrderBy
    {
        public List<BusinessEntityListQueryExtensionsOrderByAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
