/*
 * A plain list of excluded-property entries with no members of its own.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class SilverBusinessEntityListExcludeProperties : List<SilverBusinessEntityListExcludeProperty>
    {
    }
}
