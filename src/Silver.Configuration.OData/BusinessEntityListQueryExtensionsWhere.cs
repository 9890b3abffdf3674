/*
 * Holds the filter conditions appended to an OData list query; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.OData
{
    [XmlType("ODataBusinessEntityListQueryExtensionsWhere")]
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
