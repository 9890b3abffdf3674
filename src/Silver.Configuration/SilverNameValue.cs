/*
 * A serializable name-value pair; Value starts null, while Name starts empty.
 */
using System;

namespace Silver.Configuration
{
    [Serializable]
    public class SilverNameValue
    {
        public string Name { get; set; } = "";
        public string Value { get; set; }
    }
}
