using System.Collections.Generic;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsGroupBy
    {
        public List<LookUpQueryExtensionsGroupByColumn> Columns { get; set; } = new List<LookUpQueryExtensionsGroupByColumn>();
        public Errors Errors { get; set; }
    }
}
