/*
 * Holds a service root URL and resource path for the OData domain. XML serialization skips both,
 * binary serialization also skips the root URL, and both start null.
 */
using System;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityDomainOData
    {
        [NonSerialized()]
        private string serviceRootURL;
        private string resourcePath;

        [XmlIgnore]
        public string ServiceRootURL
        {
            get { return this.serviceRootURL; }
            set { this.serviceRootURL = value; }
        }


        [XmlIgnore]
        public string ResourcePath
        {
            get { return this.resourcePath; }
            set { this.resourcePath = value; }
        }
    }
}
