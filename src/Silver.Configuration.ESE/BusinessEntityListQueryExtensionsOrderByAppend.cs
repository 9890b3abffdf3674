/*
 * One ESE ordering term: a property name and a direction that defaults to "ASC" when none is
 * given.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.ESE
{
    [XmlType("ESEBusinessEntityListQueryExtensionsOrderByAppend")]
    public class BusinessEntityListQueryExtensionsOrderByAppend : IBusinessEntityListQueryExtensionsOrderByAppend
    {
        /// <summary>"ASC" or "DESC".</summary>
        public string Direction { get; set; } = "ASC";
        public string PropertyName { get; set; } = "";
    }
}
