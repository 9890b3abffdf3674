/*
 * A serializable list of IBaseEntity items that also serves as IRuleBaseEntities; GetBaseEntities
 * returns this same list, not a copy.
 */
using Silver.Configuration;
using Silver.Core;
using Silver.Models;
using Silver.Rules.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntities : List<IBaseEntity>, IRuleBaseEntities, IEnumerable
    {
        public List<IBaseEntity> GetBaseEntities()
        {
            return this;
        }
    }
}
