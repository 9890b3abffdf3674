/*
 * Enumerates four modes of a business entity list: main, linked, check-box and copy-action lists.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
  public enum BusinessEntityListMode
  {
    MainList,
    LinkedList,
    CheckBoxList,
    CopyActionList
  }
}
