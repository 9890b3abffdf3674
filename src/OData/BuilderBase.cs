using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Joins filter predicates with a single logical operator given by the subclass.
  /// </summary>
  public abstract class BuilderBase
  {
    private String Operator = "";
    private List<FilterPredicate> filterPredicates = new List<FilterPredicate>();

    public BuilderBase(string operatorValue)
    {
      Operator = operatorValue;
    }

    public void AppendFilter(FilterPredicate filterPredicate)
    {
      filterPredicates.Add(filterPredicate);
    }

    public void AppendFilter(BuilderBase expression)
    {
      filterPredicates.Add(new FilterPredicate(expression));
    }

    public void AppendFilter(string propertyName, string dataType, object propertyValue, string _operator)
    {
      // Predicates added this way are rendered as OData version 4.
      filterPredicates.Add(new FilterPredicate(propertyName, dataType, propertyValue, _operator, 4));
    }

    public void AppendFilter(string propertyName, string dataType, object propertyValue, object propertyRangeEndValue, string _operator)
    {
      filterPredicates.Add(new FilterPredicate(propertyName, dataType, propertyValue, propertyRangeEndValue, _operator));
    }

    public string Filter()
    {
      return Filter(true);
    }

    /// <summary>
    /// With grouping true, two or more fragments are wrapped in parentheses, e.g. (a and b); one
    /// fragment stays bare.
    /// </summary>
    public string Filter(bool grouping)
    {
      string _operator = "";
      string returnValue = "";
      string filterFragment = "";
      int ctr = 0;

      if (filterPredicates.Count > 0)
      {
        // IN predicates are rendered first as a block; their own Filter returns empty, so they add
        // nothing in the loop.
        // Each property's IN list counts as one fragment.
        returnValue +=  GetInFilterResult(ref ctr);
        if (returnValue.Length > 0)
        {
          _operator = " " + this.Operator + " ";
        }

        foreach (FilterPredicate filterPredicate in filterPredicates)
        {
          filterFragment = filterPredicate.Filter();

          // not advisable, but possible: blank Filter-predicate filter
          if (filterFragment.Length > 0)
          {
            // The separator is only set after the first fragment, so there is no leading operator.
            returnValue = returnValue + _operator + filterFragment;
            _operator = " " + this.Operator + " ";
            ctr++;
          }
        }
      }
      if (ctr > 1 & grouping)
        return "(" + returnValue + ")";
      else
        return returnValue;
    }

    /// <summary>
    /// Created to handle the IN Operator for ODATA queries.
    /// </summary>
    private string GetInFilterResult(ref int ctr)
    {
      System.Collections.Generic.List<string> inFilterResults = new List<string>();

      // The operator is matched in any case, as FilterPredicate does.
      var inFilterPredicates = filterPredicates.Where(x => string.Equals(x.Operator, "IN", StringComparison.OrdinalIgnoreCase));

      if (inFilterPredicates != null)
      {
        // Values for the same property are merged into one list, e.g. Code in ('a','b').
        foreach (var item in inFilterPredicates.GroupBy(x => x.PropertyName))
        {
          StringBuilder filterResult = new StringBuilder();
          filterResult.Append($"{item.Key} in (");
          // Each value is written as the literal of its type, e.g. Qty in (1,2).
          List<string> inValues = item.Select(x => ODataLiteral.Literal(x.PropertyValue)).ToList();
          filterResult.Append(string.Join(',', inValues));
          filterResult.Append(")");
          inFilterResults.Add(filterResult.ToString());
        }
 
      }

      ctr += inFilterResults.Count;
      return String.Join (" " + this.Operator + " ", inFilterResults);

    }

    /// <summary>
    /// Read-only Property Count
    /// </summary>
    public int Count
    {
      get { return filterPredicates.Count; }
    }
  }
}
