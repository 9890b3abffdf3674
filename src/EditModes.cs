using System;

namespace Silver.BusinessEntities
{
  /// <summary>
  /// Type of postback
  /// </summary>
  public enum EditModes
  {
    None,
    Edit,
    AddNew,
    CreateNewChild,
    AddNewChild
  }
}
