
/*
 * A marker interface with no members.
 */
namespace Silver.Rules.Interfaces
{
    public interface IRuleBaseEntities
    {
    }
}
