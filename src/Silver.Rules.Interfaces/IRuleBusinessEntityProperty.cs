
namespace Silver.Rules.Interfaces
{
    public interface IRuleBusinessEntityProperty
    {
    }
}
