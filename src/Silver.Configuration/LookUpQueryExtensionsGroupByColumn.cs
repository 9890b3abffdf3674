/*
 * Names one group-by field, with an Errors object that XML serialization skips.
 */
using System.Xml.Serialization;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsGroupByColumn
    {
        [XmlIgnore]
        public Errors Errors { get; set; } = new Errors();
        public string FieldName { get; set; } = "";
    }
}
