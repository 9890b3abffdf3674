/*
 * Describes a lookup by its domain, per-domain settings, base domain settings, lookup type and
 * name. XmlIgnore keeps Errors out of XML serialization. LookupType defaults to Default and
 * LookUpDomainBase to null.
 */
using System.Xml.Serialization;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpConfiguration
    {
        public string Domain { get; set; } = "";
        public LookUpConfigurationDomains Domains { get; set; } = new LookUpConfigurationDomains();
        [XmlIgnore]
        public Errors Errors { get; set; } = new Errors();
        public LookUpDomainBase LookUpDomainBase { get; set; }
        public LookupType LookupType { get; set; }
        public string Name { get; set; } = "";
    }
}
