/*
 * Exposes a list of properties through a getter only.
 */
using System.Collections.Generic;

namespace Silver.Rules.Interfaces
{
    public interface IRuleBaseEntity
    {
        List<IRuleBaseEntityProperty> Properties { get; }
    }
}
