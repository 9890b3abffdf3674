using Silver.Rules.Interfaces;
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessObjects : List<ISilverBusinessObject>, IRuleBusinessObjects
    {
        public void Add(ISilverBusinessObject boc)
        {
            List<ISilverBusinessObject> bocs2 = this.FindAll(p => p.Name == boc.Name);
            if (bocs2.Count == 0)
            {
                base.Add(boc);
            }

            if (bocs2.Count > 0)
            {
                ISilverBusinessObject bocx2 = bocs2.Find(p => p.Configuration.Domain == boc.Configuration.Domain);
                if (bocx2 == null)
                {
                    base.Add(boc);
                }
            }
        }
    }
}
