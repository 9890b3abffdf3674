/*
 * Serializable list of BaseEntityProperty; GetProperties returns this same list, so changes made
 * through it alter the collection.
 */
using Silver.Configuration;
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityProperties : List<BaseEntityProperty>
    {
        public List<BaseEntityProperty> GetProperties()
        {
            return this;
        }

    }
}
