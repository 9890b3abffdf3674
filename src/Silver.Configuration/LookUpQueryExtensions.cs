
/*
 * Groups a lookup's query extensions. Order-by, select and where are created with the instance,
 * while aggregate and group-by start null and need a null check.
 */
namespace Silver.Configuration
{
    public class LookUpQueryExtensions
    {
        public LookUpQueryExtensionsAggregate Aggregate { get; set; }
        public LookUpQueryExtensionsGroupBy GroupBy { get; set; }
        public LookUpQueryExtensionsOrderBy OrderBy { get; set; } = new LookUpQueryExtensionsOrderBy();
        public LookUpQueryExtensionsSelect Select { get; set; } = new LookUpQueryExtensionsSelect();
        public LookUpQueryExtensionsWhere Where { get; set; } = new LookUpQueryExtensionsWhere();
    }
}
