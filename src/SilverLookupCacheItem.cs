/*
 * Holds a cache item's served-instance count, which starts at zero and can be set to any value.
 */
namespace Silver.BusinessEntities;

public class SilverLookupCacheItem
{
    private int instancesServed = 0;

    public int InstancesServed
    {
        get
        {
            return instancesServed;
        }
        set
        {
            this.instancesServed = value;
        }
    }
}
