/*
 * Holds the filter conditions appended to an ESE list query; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.ESE
{
    [XmlType("ESEBusinessEntityListQueryExtensionsWhere")]
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
