/*
 * Holds the ordering terms appended to an OleDB list query; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.OleDB
{
    [XmlType("OleDBBusinessEntityListQueryExtensionsOrderBy")]
    public class BusinessEntityListQueryExtensionsOrderBy
    {
        public List<BusinessEntityListQueryExtensionsOrderByAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
