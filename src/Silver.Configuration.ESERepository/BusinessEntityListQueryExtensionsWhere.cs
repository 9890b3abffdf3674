/*
 * Holds the filter conditions appended to an ESE repository list query; the list starts empty
 * rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.ESERepository
{
    [XmlType("ESERepositoryBusinessEntityListQueryExtensionsWhere")]
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
