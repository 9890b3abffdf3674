/*
 * Builds an OData request URI for one resource set from a service root, an optional key, selected
 * properties, filters, an apply transformation, ordering, paging and a count flag. Callers set up
 * the parts through the Append and PrimaryKey methods and the properties, then call Request (or
 * ToString) to put them together. Request reads the collected state each time it runs and does not
 * change it, so it can be called again after more parts are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silver.Core;

namespace Silver.BusinessEntities.OData
{  
   public class SilverODataRequestBuilder
   {
      /// <summary>
      /// Always stored with a trailing "/" (see the constructor), so relative resource paths
      /// resolve beneath it.
      /// </summary>
      private string serviceRootURL;
      private string resourcePath;

      protected KeyPredicate primaryKey = null;
      protected List<String> selectProperties = new List<string>();
      protected AndBuilder filterExpressions = new AndBuilder();
      protected OrderByExpression orderByExpressions = new OrderByExpression();
      private string applyExpression = null;
      /// <summary>
      /// -1 means no $top is sent; 0 or more is sent as is, so 0 produces $top=0.
      /// </summary>
      private Int32 topRows = -1;
      private Int32 skipRows = 0;
      private Boolean count = false;

      public SilverODataRequestBuilder(string serviceRootURL, string resourcePath)
      {
         UriBuilder fullPathBuilder = new UriBuilder(serviceRootURL);
         if (!fullPathBuilder.Path.EndsWith("/", System.StringComparison.Ordinal))
         {
            fullPathBuilder.Path += "/";
         }

         this.serviceRootURL = fullPathBuilder.Uri.AbsoluteUri;
         this.resourcePath = resourcePath;
      }

      public void PrimaryKey(object value, String dataType)
      {
         this.primaryKey = new KeyPredicate(value, dataType);
      }

      public void AppendSelect(String property)
      {
         // Duplicates are skipped by exact string comparison, so each property shows up once in
         // $select, in the order it was first added.
         if(!selectProperties.Contains(property))
            selectProperties.Add(property);
      }

      public void AppendFilter(FilterPredicate filterPredicate)
      {
         this.filterExpressions.AppendFilter(filterPredicate);
      }

      public void AppendFilter(BuilderBase expression)
      {
         this.filterExpressions.AppendFilter(new FilterPredicate(expression));
      }

      public void AppendFilter(string propertyName, String dataType, object propertyValue, String _operator)
      {
         this.filterExpressions.AppendFilter(propertyName, dataType, propertyValue, _operator);
      }

      public void AppendFilter(string propertyName, String dataType, object propertyValue, object propertyRangeEndValue, String _operator)
      {
         this.filterExpressions.AppendFilter(propertyName, dataType, propertyValue, propertyRangeEndValue, _operator);
      }

      /// <summary>
      /// Each call adds one predicate, and the predicates keep call order, so the first call is the
      /// primary sort.
      /// </summary>
      public void AppendOrderBy(String expression, String direction)
      {
         OrderByPredicate orderByPredicate = new OrderByPredicate();
         orderByPredicate.Expression = expression;
         orderByPredicate.Direction = direction;
         orderByExpressions.Add(orderByPredicate);
      }

      public Uri Request()
      {
         String queryPath = resourcePath;
         // "/$count" is appended before any key predicate, so with a key set the path becomes
         // "Orders/$count(key)".
         if (count)
         {
            queryPath += "/$count";
         }
         if (primaryKey != null)
         {
            queryPath = queryPath + "(" + this.primaryKey.ToString() + ")";
         }

         SilverUriBuilder uriBuilder = new SilverUriBuilder(new Uri(new Uri(serviceRootURL), queryPath));

         // Counting suppresses $top, $skip, $select and $orderby, but filtering and $apply still
         // apply to what is counted.
         if (!count && topRows >= 0)
         {
            uriBuilder.Parameters.Add("$top", topRows.ToString());
         }

         if (!count && skipRows > 0)
         {
            uriBuilder.Parameters.Add("$skip", skipRows.ToString());
         }

         if (!count && selectProperties.Count > 0)
         {
            uriBuilder.Parameters.Add("$select", String.Join(",", selectProperties.ToArray()));
         }

         // A key addresses a single entity, so filter, apply and order-by parts are dropped
         // whenever PrimaryKey has been called.
         if (primaryKey == null)
         {
            String filterExpressionString = filterExpressions.Filter(false);
           
            if (!string.IsNullOrEmpty(applyExpression))
            {
               string applyfilter = applyExpression;
               if (filterExpressionString.Length > 0)
               {
                  // When both are present, the filter is folded into the apply pipeline and no
                  // separate $filter is sent. Example: filter "Age gt 5" with apply
                  // "groupby((City))" gives $apply=filter(Age gt 5)/groupby((City)).
                  applyfilter = "filter(" + filterExpressionString + ")/" + applyExpression;
               }
               uriBuilder.Parameters.Add("$apply", applyfilter);
            }
            else if(filterExpressionString.Length > 0)
            {
               uriBuilder.Parameters.Add("$filter", filterExpressionString);
            }

            if (!count && orderByExpressions.Count > 0)
            {
               uriBuilder.Parameters.Add("$orderby", orderByExpressions.ToString());
            }
         }

         return uriBuilder.ToUri();
      }

      /// <summary>
      /// Rebuilds the URI on every call rather than caching it.
      /// </summary>
      public override string ToString()
      {
         return Request().ToString();
      }


      public bool Count
      {
         get
         {
            return count;
         }
         set
         {
            count = value;
         }
      }

      public int TopRows 
      {
         get
         {
            return topRows;
         }
         set
         {
            topRows = value;
         }
      }

      public int SkipRows 
      {
         get
         {
            return skipRows;
         }
         set
         {
            skipRows = value;
         }
      }

      public string ApplyExpression
      {
         get
         {
            return applyExpression;
         }
         set
         {
            applyExpression = value;
         }
      }
   }
}
