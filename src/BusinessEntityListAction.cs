/*
 * Enumerates the list actions: none, methods, or users.
 */
namespace Silver.BusinessEntities
{
  public enum BusinessEntityListAction
  {
    None,
    Methods,
    Users
  }
}
