/*
 * A plain list of lookup cache items with no members of its own.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities;

public class SilverLookupCache : List<SilverLookupCacheItem>
{
}
