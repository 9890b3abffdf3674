/*
 * Holds the filter conditions appended to an OleDB list query; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.OleDB
{
    [XmlType("OleDBBusinessEntityListQueryExtensionsWhere")]
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
