
/*
 * Gives read-only access to an order-by append's direction and property name strings.
 */
namespace Silver.Configuration
{
    public interface IBusinessEntityListQueryExtensionsOrderByAppend
    {
        string Direction { get; }
        string PropertyName { get; }
    }
}
