using System;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Represents a OData order-by predicate element
  /// </summary>
  public class OrderByPredicate
  {
    public string Expression;
    public string Direction;

    /// <summary>
    /// The direction is lower-cased; an empty direction leaves the service default order. A null
    /// Direction throws.
    /// </summary>
    public override string ToString()
    {
      if(Direction.Length > 0)
        return Expression + " " + Direction.ToLower();
      else
        return Expression;
    }
  }
}
