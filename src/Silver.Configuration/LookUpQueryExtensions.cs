
namespace Silver.Configuration
{
    public class LookUpQueryExtensions
    {
        public LookUpQueryExtensionsAggregate Aggregate { get; set; }
        public LookUpQueryExtensionsGroupBy GroupBy { get; set; }
        public LookUpQueryExtensionsOrderBy OrderBy { get; set; }
        public LookUpQueryExtensionsSelect Select { get; set; }
        public LookUpQueryExtensionsWhere Where { get; set; }
    }
}
