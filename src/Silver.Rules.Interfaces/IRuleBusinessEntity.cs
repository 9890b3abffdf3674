/*
 * Contract for an entity that rules can fetch by primary key value, with flags to ignore security
 * and triggers, and can turn into a search entity. It exposes its properties, key property,
 * configuration and base entities.
 */
using System;
using System.Collections.Generic;

namespace Silver.Rules.Interfaces
{
    public interface IRuleBusinessEntity
    {
        void Fetch(string primaryKeyValue, IRuleBusinessObjects businessObjects, List<IRuleBusinessEntityProperty> parameters, bool ignoreSecurity, bool ignoreTriggers);
        IRuleBusinessEntity MakeSearchEntity();
        IRuleBaseEntities BaseEntities { get; }
        IRuleBusinessEntityConfiguration Configuration { get; }
        IRuleBusinessEntityProperty KeyProperty { get; }
        List<IRuleBusinessEntityProperty> Properties { get; }
    }
}
