/*
 * A builder whose conditions are joined with and, so every condition must hold.
 */
namespace Silver.BusinessEntities.OData
{
  public class AndBuilder : BuilderBase
  {
    public AndBuilder()
      : base("and") { }
  }
}
