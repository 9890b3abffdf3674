/*
 * XML-serialized OData list-query parameter that names one property, empty by default.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OData
{
    [XmlType("ODataBusinessEntityListQueryExtensionParameter")]
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
