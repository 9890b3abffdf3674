using System.Collections.Generic;
using Silver.Configuration.OleDB;

namespace Silver.Configuration.ESE
{
    public class BusinessEntityListQueryExtensionsOrderBy
    {
        public List<BusinessEntityListQueryExtensionsOrderByAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsOrderByAppend>();
    }
}
