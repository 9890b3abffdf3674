
/*
 * One entry that names a property; the name defaults to empty.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityListExcludeProperty
    {
        public string Name { get; set; } = "";
    }
}
