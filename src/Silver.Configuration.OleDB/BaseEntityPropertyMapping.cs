/*
 * Holds the OleDB data column name of one property mapping, empty by default.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.OleDB
{
    [XmlType("OleDBBaseEntityPropertyMapping")]
    public class BaseEntityPropertyMapping
    {
        public string DataColumnName { get; set; } = "";
    }
}
