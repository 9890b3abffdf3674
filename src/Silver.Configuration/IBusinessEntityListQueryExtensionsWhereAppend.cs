
/*
 * Gives read-only access to a where append's property name and value strings.
 */
namespace Silver.Configuration
{
    public interface IBusinessEntityListQueryExtensionsWhereAppend
    {
        string PropertyName { get; }
        string PropertyValue { get; }
    }
}
