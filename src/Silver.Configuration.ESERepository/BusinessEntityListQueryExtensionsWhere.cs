using System.Collections.Generic;
using Silver.Configuration.OleDB;

namespace Silver.Configuration.ESERepository
{
    public class BusinessEntityListQueryExtensionsWhere
    {
        public List<BusinessEntityListQueryExtensionsWhereAppend> Appends { get; set; } = new List<BusinessEntityListQueryExtensionsWhereAppend>();
    }
}
