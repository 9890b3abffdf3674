using System.Collections.Generic;

namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionsOrderBy
    {
        public List<BusinessEntityListQueryExtensionsOrderByAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
