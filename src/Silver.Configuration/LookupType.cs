
/*
 * Default is zero and so the default value; Aggregate is one.
 */
namespace Silver.Configuration
{
    public enum LookupType
    {
        Default,
        Aggregate
    }
}
