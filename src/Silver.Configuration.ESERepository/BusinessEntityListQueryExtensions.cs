using Silver.Configuration.OleDB;

namespace Silver.Configuration.ESERepository
{
    public class BusinessEntityListQueryExtensions
    {
        public BusinessEntityListQueryExtensionsWhere Where { get; set; }
    }
}
