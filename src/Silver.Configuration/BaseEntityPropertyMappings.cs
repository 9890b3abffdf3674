/*
 * Names a list of BaseEntityPropertyMapping entries and adds no members of its own.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BaseEntityPropertyMappings : List<BaseEntityPropertyMapping>
    {
    }
}
