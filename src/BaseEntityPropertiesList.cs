/*
 * Serializable list whose elements are each a whole BaseEntityProperties list.
 */
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityPropertiesList : List<BaseEntityProperties>
    {

    }
}
