
namespace Silver.Configuration
{
    public enum LookupType
    {
        Aggregate
    }
}
