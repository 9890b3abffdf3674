
namespace Silver.Configuration
{
    public interface IBusinessEntityListQueryExtensionsWhereAppend
    {
        object PropertyName { get; }
        string PropertyValue { get; }
    }
}
