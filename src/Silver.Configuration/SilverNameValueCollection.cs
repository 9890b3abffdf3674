using System;
using System.Collections.Generic;

namespace Silver.Configuration
{
    /// <summary>
    /// Values by name; names compare without regard to case.
    /// </summary>
    [Serializable]
    public class SilverNameValueCollection : List<SilverNameValue>
    {
        /// <summary>
        /// The value stored under the name, or null when there is none.
        /// </summary>
        public string Get(string name)
        {
            SilverNameValue item = FindByName(name);
            return item == null ? null : item.Value;
        }

        /// <summary>
        /// Replaces the value stored under the name, or adds it.
        /// </summary>
        public void Set(string name, string value)
        {
            SilverNameValue item = FindByName(name);
            if (item == null)
            {
                Add(new SilverNameValue { Name = name, Value = value });
            }
            else
            {
                item.Value = value;
            }
        }

        private SilverNameValue FindByName(string name)
        {
            return Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
