/*
 * ESE repository list-query extensions carry only a where part, which starts as an empty object.
 */
using System.Xml.Serialization;

namespace Silver.Configuration.ESERepository
{
    [XmlType("ESERepositoryBusinessEntityListQueryExtensions")]
    public class BusinessEntityListQueryExtensions
    {
        public BusinessEntityListQueryExtensionsWhere Where { get; set; } = new BusinessEntityListQueryExtensionsWhere();
    }
}
