/*
 * A builder whose conditions are joined with or, so any one condition is enough.
 */
namespace Silver.BusinessEntities.OData
{
  public class OrBuilder : BuilderBase
  {
    public OrBuilder() : base("or") { }
  }
}
