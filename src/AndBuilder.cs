/*
 * Combines appended predicates into SQL joined with AND, parenthesised when several.
 */
namespace Silver.BusinessEntities;

 
 
 public class AndBuilder : BuilderBase
   {
  public  AndBuilder() : base("AND")
   {
   }
   }
