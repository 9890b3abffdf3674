/*
 * Carries an OleDbConnection for the OleDB domain; the connection is excluded from both binary and
 * XML serialization, and BaseEntity creates this object without setting one.
 */
using Silver.Configuration;
using Silver.Core;
using Silver.Models;
using System;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityDomainOleDB
    {
        [NonSerialized()]
        private OleDbConnection connection;

        [XmlIgnore]
        public OleDbConnection Connection
        {
            get { return this.connection; }
            set { this.connection = value; }
        }
    }
}
