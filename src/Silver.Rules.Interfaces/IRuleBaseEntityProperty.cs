
/*
 * A marker interface with no members, used as the element type of a property list.
 */
namespace Silver.Rules.Interfaces
{
    public interface IRuleBaseEntityProperty
    {
    }
}
