using System;
using System.Collections.Generic;
using Silver.BusinessEntities;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Builds retrieve request-uris on top of SilverODataRequestBuilder; the last built uri is kept
  /// for BaseRequest.
  /// </summary>
  public class SilverODataRetrieveBuilder : SilverODataRequestBuilder
  {
    private Uri baseUri = null;

    public SilverODataRetrieveBuilder(string serviceRootURL, string resourcePath)
      : base(serviceRootURL, resourcePath) { }

    /// <summary>
    /// Build an OData request-uri for retrieving a rowset. The result of this method will
    /// implicitly populate the BaseRequest property.
    /// </summary>
    /// <param name="searchEntity">A BaseEntity instance to which search filters and sort options have been applied</param>
    /// <param name="businessEntity">The instance of BusinessEntity that is being processed. This parameter defines
    /// which Baseentity properties are to be applied to the OData request-uri</param>
    public Uri Request(IBaseEntity searchEntity, IBusinessEntity businessEntity)
    {
      // Only the properties promoted by the business entity for this base entity take part in
      // select and filter.
      List<BaseEntityProperty> baseEntityProperties = GetBaseEntityProperties(searchEntity, businessEntity);

      // apply select
      foreach (BaseEntityProperty bep in baseEntityProperties)
      {
        AppendSelect(bep.Mapping.Domains.OData.PropertyName);
      }

      // apply filter
      foreach (BaseEntityProperty bep in baseEntityProperties)
      {
        // Primary key values are skipped here; the key overloads add the key filter themselves.
        if (!bep.Mapping.PrimaryKey)
        {
          // Null or empty values add no filter, so a blank search field never narrows the result.
          if (bep.Value != null && bep.ValueToString.Length > 0)
          {
            AppendFilter(bep.Mapping.Domains.OData.PropertyName, bep.Mapping.DataType, bep.ValueToString, "EQ");
          }
        }
      }

      // The select and filter parts appended above are rendered here, and the result is stored so
      // BaseRequest can return it.
      baseUri = base.Request();
      return baseUri;
    }

    /// <summary>
    /// Build a request-uri for retrieving a rowset based on the baseentity's primary key value.
    /// </summary>
    /// <param name="searchEntity">The entity containing search filters and the primary key value</param>
    /// <param name="businessEntity">The instance of BusinessEntity that is being processed. This parameter defines
    /// which Baseentity properties are to be applied to the OData request-uri</param>
    /// <param name="primaryKeyValue">The value of the primary key to search for.
    /// The primary key value will be ignored when it is null. It must match the data type of the primary key.</param>
    public Uri Request(IBaseEntity searchEntity, IBusinessEntity businessEntity, object primaryKeyValue)
    {
      // reset the filter, so the filters of an earlier call on this builder do not leak into this one
      filterExpressions = new AndBuilder();

      // Builds the promoted-property request first; the key filter is appended to the same filter
      // state afterwards.
      Uri returnValue = Request(searchEntity, businessEntity);

      // the above call will populate the filter with promoted properties
      // so we should use the find Method off the generic list
      BaseEntityProperty primaryKeyField = searchEntity.Properties.Find(p => p.Mapping.PrimaryKey);

      // With no key property or a null key value the promoted-property uri is returned unchanged.
      if (primaryKeyField != null && primaryKeyField.Value != null)
      {
        AppendFilter(primaryKeyField.Mapping.Domains.OData.PropertyName, primaryKeyField.Mapping.DataType, primaryKeyField.Value, "EQ");
        // Rebuilt after the key filter is appended; BaseRequest still holds the uri built before
        // it.
        returnValue = base.Request();
      }

      return returnValue;
    }

    /// <summary>
    /// Build a request-uri for retrieving a rowset based on the baseentity's primary key value.
    /// </summary>
    public Uri Request(IBaseEntity searchEntity, IBusinessEntity businessEntity, List<object> primaryKeyValues)
    {
      // reset the filter
      filterExpressions = new AndBuilder();

      // reset the orderby
      primaryKey = null;

      // clear paging
      TopRows = -1;

      // Filter, order and paging were reset above so filters from an earlier call on this builder
      // do not leak into this one.
      Uri returnValue = Request(searchEntity, businessEntity);

      // the above call will populate the filter with promoted properties
      // so we should use the find Method off the generic list
      BaseEntityProperty primaryKeyField = searchEntity.Properties.Find(p => p.Mapping.PrimaryKey);

      // Without a primary key property the key list is ignored and the promoted-property uri is
      // returned.
      if (primaryKeyField != null)
      {
        if (primaryKeyValues.Count > 0)
        {
          // The keys are or'ed, e.g. keys 1 and 2 give (Id eq 1 or Id eq 2), then and'ed with the
          // other filters.
          OrBuilder primaryKeyFilter = new OrBuilder();

          foreach (var item in primaryKeyValues)
          {
            primaryKeyFilter.AppendFilter(primaryKeyField.Mapping.Domains.OData.PropertyName, primaryKeyField.Mapping.DataType, item, "EQ");
          }

          AppendFilter(primaryKeyFilter);
        }
        else 
        {
          // this will let odata return nothing
          TopRows = 0;
        }
        // An empty key list still yields a request, but with TopRows 0 so no rows come back.
        returnValue = Request();
      }

      return returnValue;
    }

    /// <summary>
    /// Returns the full oData request uri for the BasicEntity.
    /// </summary>
    public Uri BaseRequest
    {
      get { return baseUri; }
    }

    public bool FiltersApplied
    {
      // True when any filter predicate was appended or an order key is set.
      get { return (filterExpressions.Count > 0 || primaryKey != null); }
    }

    /// <summary>
    /// Determines which basentity properties to include in the oData request-uri
    /// </summary>
    private List<BaseEntityProperty> GetBaseEntityProperties(IBaseEntity baseEntity, IBusinessEntity businessEntity)
    {
      // Promoted property names are matched against BaseEntityPropertyName.
      HashSet<string> promotedProperties = businessEntity.GetPromotedProperties(baseEntity.Configuration.Name);

      List<BaseEntityProperty> returnValue;

      // Equal counts are taken to mean every property is promoted, so the list is returned without
      // filtering by name.
      if (baseEntity.Properties.Count == promotedProperties.Count)
      {
        returnValue = baseEntity.Properties;
      }
      else
      {
        returnValue = baseEntity.Properties.FindAll(p => promotedProperties.Contains(p.Mapping.BaseEntityPropertyName));
      }

      return returnValue;
    }

  }
}
