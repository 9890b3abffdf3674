/*
 * A builder that places In between its conditions when BuilderBase joins them.
 */
namespace Silver.BusinessEntities.OData
{
  public class InBuilder : BuilderBase
  {
    public InBuilder() : base("In") { }
  }
}
