/*
 * Joins its order-by elements with commas and no spaces into an OData $orderby value, such as
 * "Name asc,Date desc".
 */
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Represents a OData order-by expression
  /// </summary>
  public class OrderByExpression : List<OrderByPredicate>
  {
    public override string ToString()
    {
      String returnValue = "";
      foreach (OrderByPredicate orderByPredicate in this)
        returnValue = returnValue + "," + orderByPredicate.ToString();
      // Drops the leading comma; an empty list yields an empty string.
      return returnValue.Length > 0 ? returnValue.Substring(1) : returnValue;
    }
  }
}
