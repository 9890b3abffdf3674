/*
 * Collects predicates and renders them as one SQL condition joined by the operator given to the
 * constructor. Each AppendWhere overload wraps its arguments in a WherePredicate, or adds a ready
 * predicate such as another builder, so AND and OR groups can nest inside each other. SQL asks
 * every predicate for its text in the order they were appended and joins only the non-empty ones.
 */
namespace Silver.BusinessEntities;

 
 using System.Collections.Generic;
 
 public abstract class BuilderBase : PredicateBase
  {
  private string Operator = "";
  
  private List<PredicateBase> predicates = new List<PredicateBase>();
 
  public BuilderBase(string operatorValue)
   {
   this.Operator = operatorValue;
   }
 
  public void AppendWhere(PredicateBase predicate)
  {
      this.predicates.Add(predicate);
  }

  public void AppendWhere(string columnName, string unaryOperator)
   {
     this.predicates.Add(new WherePredicate(columnName, unaryOperator));
   }
 
  public void AppendWhere(string columnName, string dataType, object columnValue, string _operator)
   {
     this.predicates.Add(new WherePredicate(columnName, dataType, columnValue, _operator));
   }
 
  public void AppendWhere(string columnName, string dataType, object columnValue, object columnRangeEndValue, string _operator)
   {
   
     this.predicates.Add(new WherePredicate(columnName, dataType, columnValue, columnRangeEndValue, _operator));
   }
 
  public void AppendWhere(string columnName, string dataType, string[] inValues, string inOperator)
  {

       this.predicates.Add(new WherePredicate(columnName, dataType, inValues, inOperator));
  }

  public void AppendWhere(string columnName, string dataType, SilverQueryBuilder subQuery, string inOperator)
  {

        this.predicates.Add(new WherePredicate(columnName, dataType, inOperator, subQuery));
  }
 
  public void AppendWhere(string columnName, string dataType, SQLValues sqlValues, string inOperator)
  {   
        this.predicates.Add(new WherePredicate(columnName, dataType, sqlValues, inOperator));
  }
 
  /// <summary>
  /// Empty predicate texts are skipped and not counted, so the separator only ever sits between
  /// real clauses. Example under AND: three predicates whose texts are "a", "" and "c" give "(a AND
  /// c)"; a single non-empty text "a" gives "a" without parentheses; no predicates or only empty
  /// texts give "".
  /// </summary>
  public override string SQL(string oleDBType)
    {
    string result = "";
    string _operator = "";
    string _sql = "";
    int predicateCount = 0;

    if (this.predicates.Count > 0)
      {
      foreach (PredicateBase item in this.predicates)
        {
        _sql = item.SQL(oleDBType);
        if (_sql.Length > 0)
          {
          result = result + _operator + _sql;
          _operator = " " + this.Operator + " ";
          predicateCount++;
          }
        }
      }
 
    if (predicateCount > 1) return "(" + result + ")";
    else return result;
    }
 
  }
