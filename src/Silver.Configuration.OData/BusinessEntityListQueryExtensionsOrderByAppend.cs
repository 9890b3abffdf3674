/*
 * One OData ordering term: a property name and a direction that defaults to "ASC" when none is
 * given.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OData
{
    [XmlType("ODataBusinessEntityListQueryExtensionsOrderByAppend")]
    public class BusinessEntityListQueryExtensionsOrderByAppend : IBusinessEntityListQueryExtensionsOrderByAppend
    {
        /// <summary>"ASC" or "DESC".</summary>
        public string Direction { get; set; } = "ASC";
        public string PropertyName { get; set; } = "";
    }
}
