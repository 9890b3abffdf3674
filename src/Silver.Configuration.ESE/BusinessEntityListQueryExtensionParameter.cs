/*
 * XML-serialized ESE list-query parameter that names one property, empty by default.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.ESE
{
    [XmlType("ESEBusinessEntityListQueryExtensionParameter")]
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
