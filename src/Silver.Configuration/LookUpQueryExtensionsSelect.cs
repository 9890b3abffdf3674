/*
 * Holds a lookup's select appends in a list that starts empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsSelect
    {
        public List<LookUpQueryExtensionsSelectAppend> Appends { get; set; } = new List<LookUpQueryExtensionsSelectAppend>();
    }
}
