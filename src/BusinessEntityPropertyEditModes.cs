/*
 * Enumerates the edit states of a business entity property: none, adding new, or editing.
 */
namespace Silver.BusinessEntities
{
  public enum BusinessEntityPropertyEditModes
  {
    None,
    AddNew,
    Edit
  }
}
