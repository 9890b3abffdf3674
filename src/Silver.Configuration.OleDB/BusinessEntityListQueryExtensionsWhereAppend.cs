/*
 * One OleDB filter condition, every part kept as a string: property, operator, value and data
 * type, plus InLookUp and InValues. Each starts as an empty string.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OleDB
{
    [XmlType("OleDBBusinessEntityListQueryExtensionsWhereAppend")]
    public class BusinessEntityListQueryExtensionsWhereAppend : IBusinessEntityListQueryExtensionsWhereAppend
    {
        public string DataType { get; set; } = "";
        public string InLookUp { get; set; } = "";
        public string InValues { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
