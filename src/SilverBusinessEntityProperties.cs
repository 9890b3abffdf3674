/*
 * A serializable List of SilverBusinessEntityProperty entries that adds nothing beyond a
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessEntityProperties : List<SilverBusinessEntityProperty>
    {
        public SilverBusinessEntityProperties()
        {
        }
    }
}
