using System.Collections.Generic;
using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsAggregate
    {
        public List<LookUpQueryExtensionsAggregateColumn> Columns { get; set; } = new List<LookUpQueryExtensionsAggregateColumn>();
        public Errors Errors { get; set; }
    }
}
