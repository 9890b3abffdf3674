/*
 * A plain list of constraints with no members of its own.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class SilverCopyActionConstraints : List<SilverCopyActionConstraint>
    {
    }
}
