/*
 * One OData filter condition: property, operator, value and data type as strings, all empty by
 * default; unlike the ESE and OleDB forms it has no InLookUp or InValues.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OData
{
    [XmlType("ODataBusinessEntityListQueryExtensionsWhereAppend")]
    public class BusinessEntityListQueryExtensionsWhereAppend : IBusinessEntityListQueryExtensionsWhereAppend
    {
        public string DataType { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
