
/*
 * A marker interface with no members; SilverBusinessEntityListConfiguration implements it.
 */
namespace Silver.Rules.Interfaces
{
    public interface IRuleSilverBusinessEntityListConfiguration
    {
    }
}
