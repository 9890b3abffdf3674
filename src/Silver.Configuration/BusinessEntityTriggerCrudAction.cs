
/*
 * Retrieve is the only member, so it is also the default value, zero.
 */
namespace Silver.Configuration
{
    public enum BusinessEntityTriggerCrudAction
    {
        Retrieve
    }
}
