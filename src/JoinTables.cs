/*
 * Lists join definitions, each with a join type, table name, alias and an AND-combined join
 * predicate.
 */
namespace Silver.BusinessEntities;

 using System.Collections.Generic;
 
 public class JoinTables : List<JoinTable>
   {

  public JoinTables()
    {
    }
   }
 
 public class JoinTable
   {
  public JoinType JoinType;
  public string JoinTableName;
  public string JoinTableAlias;
  public AndBuilder JoinPredicate;
 
  public JoinTable()
     {
     }
   }
