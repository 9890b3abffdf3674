/*
 * A serializable List of SilverBusinessEntityMatrixList entries that adds nothing beyond a
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessEntityMatrixLists : List<SilverBusinessEntityMatrixList>
    {
        public SilverBusinessEntityMatrixLists()
        {
        }

    }
}
