/*
 * XML-mapped ESE list-query extensions: ordering, parameters and where-appends. Where starts as an
 * empty object, but OrderBy and Parameters stay null until set or deserialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.Configuration.ESE
{
    [XmlType("ESEBusinessEntityListQueryExtensions")]
    public class BusinessEntityListQueryExtensions
    {
        public BusinessEntityListQueryExtensionsOrderBy OrderBy { get; set; }
        public List<BusinessEntityListQueryExtensionParameter> Parameters { get; set; }
        public BusinessEntityListQueryExtensionsWhere Where { get; set; } = new BusinessEntityListQueryExtensionsWhere();
    }
}
