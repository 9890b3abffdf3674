/*
 * Holds connection details for the ESE domain. All three properties are XmlIgnore, so XML
 * serialization skips them, and oleDBType is also left out of binary serialization. Each starts as
 * an empty string.
 */
using System;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityDomainESE
    {
        [NonSerialized()]
        private string oleDBType = "";
        private string oleDBConnectionString = "";
        private string serviceURL = "";

        [XmlIgnore]
        public string OleDBType { get => this.oleDBType; set => this.oleDBType = value; }
        [XmlIgnore]
        public string OleDBConnectionString { get => this.oleDBConnectionString; set => this.oleDBConnectionString = value; }
        [XmlIgnore]
        public string ServiceURL { get => this.serviceURL; set => this.serviceURL = value; }
    }
}
