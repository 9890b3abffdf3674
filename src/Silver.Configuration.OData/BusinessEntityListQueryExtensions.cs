using System.Collections.Generic;
using Silver.Configuration.OleDB;

namespace Silver.Configuration.OData
{
    public class BusinessEntityListQueryExtensions
    {
        public BusinessEntityListQueryExtensionsOrderBy OrderBy { get; set; }
        public List<BusinessEntityListQueryExtensionParameter> Parameters { get; set; } = new List<BusinessEntityListQueryExtensionParameter>();
        public BusinessEntityListQueryExtensionsWhere Where { get; set; }
    }
}
