/*
 * Wraps an IRuleBusinessEntity as Data and can make a search entity.
 */
using System;

namespace Silver.Rules.Interfaces
{
    public interface IRuleSilverBusinessEntity
    {
        IRuleSilverBusinessEntity MakeSearchEntity();
        IRuleBusinessEntity Data { get; }
    }
}
