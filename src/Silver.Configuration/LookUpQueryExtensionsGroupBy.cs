/*
 * Lists group-by columns, which start empty rather than null, with an Errors object that XML
 * serialization skips.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsGroupBy
    {
        public List<LookUpQueryExtensionsGroupByColumn> Columns { get; set; } = new List<LookUpQueryExtensionsGroupByColumn>();
        [XmlIgnore]
        public Errors Errors { get; set; } = new Errors();
    }
}
