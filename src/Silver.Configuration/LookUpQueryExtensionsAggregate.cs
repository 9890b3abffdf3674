/*
 * Lists aggregate columns, which start null, with an Errors object that XmlIgnore keeps out of
 * XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsAggregate
    {
        public List<LookUpQueryExtensionsAggregateColumn> Columns { get; set; }
        [XmlIgnore]
        public Errors Errors { get; set; } = new Errors();
    }
}
