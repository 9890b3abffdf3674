/*
 * Loads a page of entities that match a search entity, given a start row and page size, and then
 * returns the loaded entities as a list.
 */
using System;
using System.Collections.Generic;

namespace Silver.Rules.Interfaces
{
    public interface IRuleSilverBusinessEntityList
    {
        void GetEntities(IRuleSilverBusinessEntity searchEntity, IRuleBusinessObjects businessObjects, int startRowIndex, int pageSize);
        List<IRuleSilverBusinessEntity> GetListIRuleBusinessEntity();
        IRuleSilverBusinessEntityListConfiguration Configuration { get; }
    }
}
