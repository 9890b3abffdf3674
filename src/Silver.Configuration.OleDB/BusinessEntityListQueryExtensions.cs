using System.Collections.Generic;

namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensions
    {
        public BusinessEntityListQueryExtensionsOrderBy OrderBy { get; set; }
        public List<BusinessEntityListQueryExtensionParameter> Parameters { get; set; } = new List<BusinessEntityListQueryExtensionParameter>();
        public BusinessEntityListQueryExtensionsWhere Where { get; set; }
    }
}
