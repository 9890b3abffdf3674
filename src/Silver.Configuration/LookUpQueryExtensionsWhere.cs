/*
 * Holds a lookup's where appends in a list that starts empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsWhere
    {
        public List<LookUpQueryExtensionsWhereAppend> Appends { get; set; } = new List<LookUpQueryExtensionsWhereAppend>();
    }
}
