/*
 * One ESE repository filter condition: property, operator and value, each an empty string by
 * default, with no data type.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.ESERepository
{
    [XmlType("ESERepositoryBusinessEntityListQueryExtensionsWhereAppend")]
    public class BusinessEntityListQueryExtensionsWhereAppend : IBusinessEntityListQueryExtensionsWhereAppend
    {
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
