/*
 * A list of base actions that can also hold PrivilegedActionSecurity items.
 */
using System.Collections.Generic;

namespace Silver.Security
{
    public class PrivilegedActions : List<PrivilegedActionBase>
    {
    }
}
