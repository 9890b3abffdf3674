/*
 * A serializable list of business objects that also serves as IRuleBusinessObjects and keeps its
 * entries unique by name plus configuration domain.
 */
using Silver.Rules.Interfaces;
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessObjects : List<ISilverBusinessObject>, IRuleBusinessObjects
    {
        /// <summary>
        /// Adds boc only when no entry has both the same Name and the same Configuration.Domain,
        /// and otherwise ignores it. For example, with Order/OleDB present, Order/OData is added
        /// but a second Order/OleDB is not. This method hides List.Add, so calls made through a
        /// List&lt;ISilverBusinessObject&gt; reference skip the check.
        /// </summary>
        public void Add(ISilverBusinessObject boc)
        {
            List<ISilverBusinessObject> sameNameObjects = this.FindAll(p => p.Name == boc.Name);
            if (sameNameObjects.Count == 0)
            {
                base.Add(boc);
            }

            if (sameNameObjects.Count > 0)
            {
                ISilverBusinessObject sameDomainObject = sameNameObjects.Find(p => p.Configuration.Domain == boc.Configuration.Domain);
                if (sameDomainObject == null)
                {
                    base.Add(boc);
                }
            }
        }
    }
}
