/*
 * Holds a list of order-by entries, each pairing an expression string with a direction string.
 */
namespace Silver.BusinessEntities;

 
 using System.Collections.Generic;
 
 public class AppendOrderBys : List<AppendOrderBy>
   {
  public AppendOrderBys()
     {
     }
   }
 
 public class AppendOrderBy
   {
  public string Expression;
  public string Direction;
 
  public AppendOrderBy()
     {
     }
   }
