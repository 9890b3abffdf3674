/*
 * Combines appended predicates into SQL joined with OR, parenthesised when several.
 */
namespace Silver.BusinessEntities;

 
 
 public class OrBuilder : BuilderBase
   {
  public  OrBuilder() : base("OR")
   {
   }
   }
