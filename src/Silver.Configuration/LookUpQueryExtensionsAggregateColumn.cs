/*
 * Describes one aggregate column by field name, alias and LookupAggregateFunction; XmlIgnore
 * leaves its Errors object out of XML.
 */
using System.Xml.Serialization;
using Silver.Core;
using Silver.Models.EditModel.Lookup;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsAggregateColumn
    {
        public string Alias { get; set; } = "";
        [XmlIgnore]
        public Errors Errors { get; set; } = new Errors();
        public string FieldName { get; set; } = "";
        public LookupAggregateFunction Function { get; set; }
    }
}
