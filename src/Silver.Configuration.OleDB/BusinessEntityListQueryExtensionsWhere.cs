using System.Collections.Generic;

namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
