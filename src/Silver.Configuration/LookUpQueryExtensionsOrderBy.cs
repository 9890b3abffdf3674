/*
 * Holds a lookup's order-by appends in a list that starts empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsOrderBy
    {
        public List<LookUpQueryExtensionsOrderByAppend> Appends { get; set; } = new List<LookUpQueryExtensionsOrderByAppend>();
    }
}
