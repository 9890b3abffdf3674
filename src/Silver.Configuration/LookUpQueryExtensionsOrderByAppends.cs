/*
 * Names a list of lookup order-by appends and adds no members.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsOrderByAppends : List<LookUpQueryExtensionsOrderByAppend>
    {
    }
}
