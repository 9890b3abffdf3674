/*
 * Builds a callback that, for one where-append setting, copies a parent entity's property value
 * into the matching properties of a search entity.
 */
using Silver.Configuration;
using Silver.Core.Interfaces;
using System;

namespace Silver.BusinessEntities
{
    public class QueryExtensionProcessor
    {
        /// <summary>
        /// Nothing is read until the delegate runs, and both entities are captured. Only settings
        /// whose PropertyValue starts with BusinessEntityProperty: copy anything, e.g.
        /// BusinessEntityProperty:Code sets each matching search property to the parent's Code
        /// value.
        /// </summary>
        public static Action<IBusinessEntityListQueryExtensionsWhereAppend> GetDelegateFillSearchEntityPropWithParentProp(IBusinessEntity searchEntity, IBusinessEntity parentEntity)
        {
            return new Action<IBusinessEntityListQueryExtensionsWhereAppend>(
                cfg => searchEntity.Properties.FindAll(p => cfg.PropertyName == p.Mapping.PropertyName).ForEach(p =>
                {
                    if (cfg.PropertyValue.StartsWith("BusinessEntityProperty:")) p.Value = parentEntity.Properties.Find(pp => pp.Mapping.PropertyName == cfg.PropertyValue.Replace("BusinessEntityProperty:", "")).Value;
                }));
        }
    }
}
