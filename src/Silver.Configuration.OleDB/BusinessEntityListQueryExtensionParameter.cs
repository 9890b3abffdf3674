/*
 * XML-serialized OleDB list-query parameter that names one property, empty by default.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OleDB
{
    [XmlType("OleDBBusinessEntityListQueryExtensionParameter")]
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
