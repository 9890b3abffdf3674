/*
 * Resolves lookup display values, row counts and lookup datasets from configured data sources.
 * There are two ways to do it: build SQL with SilverQueryBuilder and run it over OLE DB, or build
 * OData requests and read JSON through ODataWebClientService. Public entry points switch on the
 * configuration's Domain string and route to an OLE DB or an OData path. Each path turns key,
 * display and query-extension settings, runtime filters, master properties and session security
 * properties into select, where, order-by and paging clauses. LookUpRowCount and
 * SingleValueLookUpRetrieve check a per-domain-identifier cache, keyed by SQL text or request URI,
 * before querying. Outgoing authorization problems are rethrown; most other failures go into
 * Errors and the method returns null, zero or empty text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Silver.BusinessEntities.OData;
using Silver.Cache;
using Silver.Configuration;
using Silver.Configuration.ExactOnline;
using Silver.Core;
using Silver.Models.EditModel.Lookup;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.WebServices;
using SilverCore.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Data lookup object, retrieving results from a datasource using a lookup configuration (XML configuration file)
    /// </summary>
    public class SilverLookUpDataObject
    {
        /// <summary>
        /// Holds the session security properties. A where extension whose value function starts
        /// with "SilverSession." is resolved against this collection by mapping property name. It
        /// is never null after construction, because a null constructor argument is replaced with
        /// an empty collection.
        /// </summary>
        BusinessEntityProperties securityProperties;
        /// <summary>
        /// Supplies access tokens for the OData and ExactOnline paths and may be null. When it is
        /// null, GetUserAccessToken returns null, so the OData branches of LookUpRowCount and
        /// SingleValueLookUpRetrieve record an error and stop. The filter-based OData methods
        /// instead pass a null token on.
        /// </summary>
        IUserAccessTokenProvider userAccessTokenProvider = null;
        /// <summary>
        /// Optional. When it is null, or has no cache for a domain identifier, LookUpRowCount and
        /// SingleValueLookUpRetrieve query the source on every call and store nothing.
        /// </summary>
        SilverDataObjectCacheController dataObjectCacheController = null;
        /// <summary>
        /// Handed to every ODataWebClientService this object creates. The three-argument
        /// constructor leaves it null.
        /// </summary>
        IWebClientExceptionHandler webClientExceptionHandler = null;
        /// <summary>
        /// Accumulates errors across calls. RetrieveOleDB with SilverLookUpFilters, RetrieveOData
        /// with SilverLookUpFilters (also reached through the older RetrieveOData overload) and
        /// RetrieveODataCount clear it first. The other methods only append, so read it right after
        /// the call of interest.
        /// </summary>
        Errors errors = new Errors();

        /// <summary>
        /// Variant without a web client exception handler; the OData service instances then receive
        /// null for it.
        /// </summary>
        public SilverLookUpDataObject(BusinessEntityProperties securityProperties, SilverDataObjectCacheController dataObjectCacheController, IUserAccessTokenProvider userAccessTokenProvider)
        {
            // Substituting an empty collection lets the where-extension loops call
            // securityProperties.Find without null checks. Session-based conditions then simply
            // find no property.
            if (securityProperties != null)
            {
                this.securityProperties = securityProperties;
            }
            else
            {
                this.securityProperties = new BusinessEntityProperties();
            }
            this.dataObjectCacheController = dataObjectCacheController;
            this.userAccessTokenProvider = userAccessTokenProvider;
            this.webClientExceptionHandler = null;
        }

        /// <summary>
        /// Same setup as the three-argument constructor, but also keeps the handler passed to each
        /// ODataWebClientService.
        /// </summary>
        public SilverLookUpDataObject(
            BusinessEntityProperties securityProperties,
            SilverDataObjectCacheController dataObjectCacheController,
            IUserAccessTokenProvider userAccessTokenProvider,
            IWebClientExceptionHandler webClientExceptionHandler)
        {
            if (securityProperties != null)
            {
                this.securityProperties = securityProperties;
            }
            else
            {
                this.securityProperties = new BusinessEntityProperties();
            }
            this.dataObjectCacheController = dataObjectCacheController;
            this.userAccessTokenProvider = userAccessTokenProvider;
            this.webClientExceptionHandler = webClientExceptionHandler;
        }

        /// <summary>
        /// Retrieves the row count of a lookup configuration.
        /// </summary>
        /// <param name="lookUp">The lookup configuration</param>
        /// <returns>Row count</returns>
        public int LookUpRowCount(BaseEntityPropertyLookUp lookUp)
        {
            // Stays 0 in several cases: the domain is none of OleDB, ESE, OData or ExactOnline;
            // the query fails; or the first result cell is null or DBNull.
            int rowCount = 0;

            LookUpDomainBase masterDomain = lookUp.Configuration.LookUpDomainBase;

            // Domain strings are compared case-sensitively. The OLE DB and OData blocks are
            // separate ifs, but their four domain values are distinct, so at most one block runs.
            if (lookUp.Configuration.Domain == "OleDB" || lookUp.Configuration.Domain == "ESE")
            {
                // The builder gets true as a second argument and no select columns are appended.
                // The first cell of the first row of its result is read as the count below.
                SilverQueryBuilder qb = new SilverQueryBuilder(GetOleDBType(lookUp.Configuration), true);

                qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(GetOleDBSchema(lookUp.Configuration), masterDomain.DataSourceName));

                // Query extensions
                if (masterDomain.QueryExtensions != null)
                {
                    // Each configured where extension narrows the count. Unary operators carry no
                    // value, and In/NotIn take the comma-separated InValues. Any other operator is
                    // skipped entirely when FieldValue is blank, even if its value would come from
                    // a session property.
                    foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                    {
                        string fieldName = qb.SQLNameQualifier.QualifyColumnName(whereAppend.FieldName);

                        if (IsUnaryOperator(whereAppend.Operator))
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, null, whereAppend.Operator);
                        }
                        else if (IsInOperator(whereAppend.Operator))
                        {
                            // Values are split on commas without trimming, so "A, B" yields "A"
                            // and " B".
                            qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.InValues.Split(','), whereAppend.Operator);
                        }
                        else if (whereAppend.FieldValue.Trim().Length > 0)
                        {
                            // Value from security properties
                            if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Whatever follows the prefix must equal a security property's
                                // mapping name exactly. If no such property exists the condition
                                // is dropped and the count covers more rows, not fewer.
                                string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                                BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                                if (securityProperty != null)
                                {
                                    qb.AppendWhere(fieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                                }
                            }
                            else
                            {
                                qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                            }
                        }
                    }
                }

                DataSet ds = null;
                
                // The generated SQL text doubles as the cache key. Two lookups under the same
                // domain identifier that produce identical SQL share one cached DataSet.
                string queryKey = qb.SQL;

                SilverDataObjectCache dataObjectCache = null;
                SilverDataObjectCacheItem dataObjectCacheItem = null;

                if (dataObjectCacheController != null)
                {
                    // Caches are looked up per domain identifier, so identical SQL under different
                    // identifiers is cached separately.
                    dataObjectCache = dataObjectCacheController.GetCache(masterDomain.Identifier);
                    if (dataObjectCache != null)
                    {
                        dataObjectCacheItem = dataObjectCache.Get(queryKey);
                    }
                }

                if (dataObjectCacheItem != null)
                {
                    // A hit skips the database entirely. The stored object is cast to DataSet, so
                    // this key must only ever hold a DataSet.
                    ds = (DataSet)dataObjectCacheItem.Data;
                }
                else
                {
                    // On an open or fill failure, the lookup name, exception message and SQL are
                    // recorded. ds is then null or an empty DataSet, and the Tables.Count check
                    // below keeps either out of the cache.
                    try
                    {
                        // Dataset uitlezen
                        OleDbConnection myConnection = new OleDbConnection(GetOleDBConnectionstring(lookUp.Configuration));
                        OleDbCommand myCommand = new OleDbCommand(queryKey, myConnection);

                        myConnection.Open();

                        OleDbDataAdapter da = new OleDbDataAdapter(myCommand);
                        ds = new DataSet();
                        da.Fill(ds);

                        myConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Error("SilverLookUpDataObject.SingleValueLookUpRetrieve: [" + lookUp.Configuration.Name + "] " + ex.Message + " - " + qb.SQL));
                    }

                    // Bijwerken van de cache
                    if (dataObjectCache != null && ds != null && ds.Tables.Count > 0)
                    {
                        dataObjectCache.Add(new SilverDataObjectCacheItem(queryKey, ds));
                    }
                }

                // Needs at least one table with at least one row. Otherwise rowCount keeps its
                // initial 0.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The cell is unboxed with a direct int cast, so the provider must return an
                    // Int32 here. Null and DBNull leave rowCount at 0.
                    object count = ds.Tables[0].Rows[0][0];
                    if (count != DBNull.Value && count != null)
                        rowCount = (int)count;
                }
            }
            if (lookUp.Configuration.Domain == "OData" || lookUp.Configuration.Domain == "ExactOnline")
            {
                // Get JSON
                SilverUserAccessToken userAccessToken = GetUserAccessToken(lookUp);

                // Without a token the error is recorded and 0 returned before any request is built
                // or the cache is consulted.
                if (userAccessToken == null)
                {
                    errors.Add(new Error("SilverLookUpDataObject.LookUpRowCount : Access Token not found"));
                    return 0;
                }

                // For ExactOnline this throws OutgoingAuthorizationProblemException unless the
                // token is an ExactOnline token with a profile id. The call sits outside the try,
                // so the exception reaches the caller.
                ValidateExactOnlineAuthorization(lookUp.Configuration, userAccessToken);

                // GetODataServiceRoot throws InvalidOperationException for an ExactOnline data
                // source missing from the catalogue or lacking GET; that also propagates. Count is
                // set on the builder and the response is read with ReadCount.
                SilverODataRequestBuilder rb = new SilverODataRequestBuilder(GetODataServiceRoot(lookUp.Configuration), masterDomain.DataSourceName);
                rb.Count = true;

                // Query extensions
                if (masterDomain.QueryExtensions != null)
                {
                    // Unlike the OLE DB branch, In/NotIn operators get no special case here. They
                    // fall into the value branch and are added only when FieldValue is non-blank,
                    // with FieldValue as the value.
                    foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                    {
                        if (IsUnaryOperator(whereAppend.Operator))
                        {
                            rb.AppendFilter(whereAppend.FieldName, whereAppend.DataType, null, whereAppend.Operator);
                        }
                        else if (whereAppend.FieldValue.Trim().Length > 0)
                        {
                            // Value from security properties
                            if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                                BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                                if (securityProperty != null)
                                {
                                    rb.AppendFilter(whereAppend.FieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                                }
                            }
                            else
                                rb.AppendFilter(whereAppend.FieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                        }
                    }
                }

                // The request URI string is the cache key. Entries under it hold a boxed int, not
                // a DataSet.
                Uri queryKey = rb.Request();

                SilverDataObjectCache dataObjectCache = null;
                SilverDataObjectCacheItem dataObjectCacheItem = null;

                if (dataObjectCacheController != null)
                {
                    dataObjectCache = dataObjectCacheController.GetCache(masterDomain.Identifier);
                    if (dataObjectCache != null)
                    {
                        dataObjectCacheItem = dataObjectCache.Get(queryKey.ToString());
                    }
                }

                if (dataObjectCacheItem != null)
                {
                    // Unboxed directly, so the cached entry must be an int.
                    rowCount = (int)dataObjectCacheItem.Data;
                }
                else
                {
                    bool read = false;
                    try
                    {
                        ODataWebClientService dws = new ODataWebClientService(userAccessToken, webClientExceptionHandler);
                        dws.ContentType = "text/plain";
                        // The returned count is kept even when dws reports errors. Those errors
                        // stay on dws and are not copied into Errors, but the read flag below
                        // keeps such a result out of the cache.
                        rowCount = dws.ReadCount(queryKey);
                        read = dws.Errors.Count == 0;
                    }
                    catch (OutgoingAuthorizationProblemException)
                    {
                        // Authorization failures are rethrown unchanged instead of being recorded
                        // like other exceptions.
                        throw;
                    }
                    catch (Exception ex)
                    {

                        errors.Add(new Error("SilverLookUpDataObject.SingleValueLookUpRetrieve: [" + lookUp.Configuration.Name + "] " + ex.Message + " - " + rb.Request().ToString()));
                    }

                    // Bijwerken van de cache
                    if (dataObjectCache != null && read)
                    {
                        dataObjectCache.Add(new SilverDataObjectCacheItem(queryKey.ToString(), rowCount));
                    }
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Retrieves the display value of a lookup.
        /// </summary>
        /// <param name="lookUp">The lookup configuration</param>
        /// <returns>lookup dataValue</returns>
        public string SingleValueLookUpRetrieve(BaseEntityPropertyLookUp lookUp)
        {
            string ret = "";

            LookUpDomainBase masterDomain = lookUp.Configuration.LookUpDomainBase;

            // Both outputs are reset first, so a failed or empty lookup does not keep values from
            // an earlier call. FieldValue itself is cleared only when the lookup does not resolve
            // to exactly one row.
            lookUp.CodeValue = null;       
            lookUp.DataValue = null;    

            // An empty field value short-circuits to "" without querying or touching the cache.
            if (lookUp.FieldValueToString.Length == 0)
            {
                return ret;
            }

            #region OleDb/ESE
            if (lookUp.Configuration.Domain == "OleDB" || lookUp.Configuration.Domain == "ESE")
            {
                // Built without the second argument used in LookUpRowCount, so this query selects
                // columns instead of counting.
                SilverQueryBuilder qb = new SilverQueryBuilder(GetOleDBType(lookUp.Configuration));
                qb.SqlPredicateComment = "SilverLookUpDataObject.SingleValueLookUpRetrieve";


                // Selects the key, the display code column when configured, the display data
                // expression under its alias, then any select extensions. The result row is read
                // back by the display code column name and the display data alias.
                AppendDataKeyColumn(qb, masterDomain);
                AppendDisplayCodeColumn(qb, masterDomain);
                AppendDisplayDataColumn(qb, masterDomain);

                AppendQueryExtensionColumns(qb, masterDomain);

                qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(GetOleDBSchema(lookUp.Configuration), masterDomain.DataSourceName));
                // The key condition uses the key column's configured data type and the lookup's
                // own FieldValue with equality.
                qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataKeyColumnName), masterDomain.DataKeyDataType, lookUp.FieldValue, "EQ");

                // Query extensions
                if (masterDomain.QueryExtensions != null)
                {
                    // Branch order matters: unary, In/NotIn, SilverSession,
                    // BusinessEntityProperty, then constant. Unlike LookUpRowCount, a blank
                    // FieldValue does not drop the condition. The SilverSession prefix check here
                    // is case-sensitive.
                    foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                    {
                        string fieldName = qb.SQLNameQualifier.QualifyColumnName(whereAppend.FieldName);
                        if (IsUnaryOperator(whereAppend.Operator))
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, null, whereAppend.Operator);
                        }
                        else if (IsInOperator(whereAppend.Operator))
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.InValues.Split(','), whereAppend.Operator);
                        }
                        else if (whereAppend.FieldValueFunction.StartsWith("SilverSession."))
                        {
                            string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                            BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                            if (securityProperty != null)
                            {
                                qb.AppendWhere(fieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                            }
                        }
                        else if (whereAppend.FieldValueFunction.StartsWith("BusinessEntityProperty:"))
                        {
                            // "BusinessEntityProperty:Name" reads master property Name from
                            // MasterPropertyCollection. When that collection is null or empty, the
                            // configured FieldValue is used instead.
                            if (lookUp.MasterPropertyCollection != null && lookUp.MasterPropertyCollection.Count > 0)
                            {
                                string masterPropertyName = whereAppend.FieldValueFunction.Substring("BusinessEntityProperty:".Length);
                                qb.AppendWhere(fieldName, whereAppend.DataType, lookUp.MasterPropertyCollection.Get(masterPropertyName), whereAppend.Operator);
                            }
                            else
                            {
                                qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                            }

                        }
                        else
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                        }
                    }
                }
                DataSet ds = null;
                
                // As in LookUpRowCount, the SQL text is the cache key within this domain
                // identifier's cache.
                string queryKey = qb.SQL;

                SilverDataObjectCache dataObjectCache = null;
                SilverDataObjectCacheItem dataObjectCacheItem = null;

                if (dataObjectCacheController != null)
                {
                    dataObjectCache = dataObjectCacheController.GetCache(masterDomain.Identifier);
                    if (dataObjectCache != null)
                    {
                        dataObjectCacheItem = dataObjectCache.Get(queryKey);
                    }
                }

                if (dataObjectCacheItem != null)
                {
                    ds = (DataSet)dataObjectCacheItem.Data;
                }
                else
                {
                    try
                    {
                        // Dataset uitlezen
                        OleDbConnection myConnection = new OleDbConnection(GetOleDBConnectionstring(lookUp.Configuration));
                        OleDbCommand myCommand = new OleDbCommand(queryKey, myConnection);

                        myConnection.Open();

                        OleDbDataAdapter da = new OleDbDataAdapter(myCommand);
                        ds = new DataSet();
                        da.Fill(ds);

                        myConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Error("SilverLookUpDataObject.SingleValueLookUpRetrieve: [" + lookUp.Configuration.Name + "] " + ex.Message + " - " + qb.SQL));
                    }

                    // Bijwerken van de cache
                    if (dataObjectCache != null && ds != null && ds.Tables.Count > 0)
                    {
                        dataObjectCache.Add(new SilverDataObjectCacheItem(queryKey, ds));
                    }
                }

                if (ds != null && ds.Tables.Count > 0)
                {
                    // Only exactly one matching row resolves the lookup. Zero or several rows
                    // clear FieldValue, CodeValue and DataValue, so the field loses its stored
                    // value.
                    if (ds.Tables[0].Rows.Count == 1)
                    {
                        if (masterDomain.DisplayCodeColumnName.Length > 0)
                        {
                            // Read by column name. The unaliased select of the display code column
                            // keeps that name in the result.
                            lookUp.CodeValue = ds.Tables[0].Rows[0][masterDomain.DisplayCodeColumnName];
                        }

                        // With calculated display data, $$column$$ placeholders in the template
                        // are filled from this row. Otherwise the value comes from the aliased
                        // display data column.
                        if (masterDomain.UseCalculatedDisplayData)
                        {
                            lookUp.DataValue = CalculateDisplayData(masterDomain.CalculatedDisplayData, ds.Tables[0].Rows[0]);
                        }
                        else
                        {
                            lookUp.DataValue = ds.Tables[0].Rows[0][masterDomain.DisplayDataColumnAlias];
                        }
                    }
                    else
                    {
                        lookUp.FieldValue = null;
                        lookUp.CodeValue = null;
                        lookUp.DataValue = null;
                    }

                    // Assigned in both the one-row and the cleared case, so a failed match returns
                    // whatever DataValueToString gives once DataValue is null.
                    ret = lookUp.DataValueToString;
                }
                else
                {
                    // Reached when the query failed and nothing usable was cached. This generic
                    // message is added on top of any detailed message recorded in the catch.
                    errors.Add(new Error("Error retrieving lookup value."));

                    lookUp.FieldValue = null;
                    lookUp.CodeValue = null;
                    lookUp.DataValue = null;
                }
            }
            #endregion
            #region OData
            if (lookUp.Configuration.Domain == "OData" || lookUp.Configuration.Domain == "ExactOnline")
            {
                // Get JSON
                SilverUserAccessToken userAccessToken = GetUserAccessToken(lookUp);

                if (userAccessToken == null)
                {
                    errors.Add(new Error("SilverLookUpDataObject.LookUpRowCount : Access Token not found"));
                    // Returns "0" as the display text when no token is available, after recording
                    // the error. The CodeValue and DataValue resets above have already happened.
                    return "0";
                }

                ValidateExactOnlineAuthorization(lookUp.Configuration, userAccessToken);

                SilverODataRequestBuilder rb = new SilverODataRequestBuilder(GetODataServiceRoot(lookUp.Configuration), masterDomain.DataSourceName);

                // Display data columns listed with ';' are selected one by one, because the OData
                // branch joins them on the client below.
                AppendDataKeyColumn(rb, masterDomain);
                AppendDisplayCodeColumn(rb, masterDomain);
                AppendDisplayDataColumn(rb, masterDomain);
                AppendQueryExtensionColumns(rb, masterDomain);

                // The data key filter uses the key's data type and the lookup's FieldValue with
                // equality, like the OLE DB branch.
                rb.AppendFilter(masterDomain.DataKeyColumnName, masterDomain.DataKeyDataType, lookUp.FieldValue, "EQ");

                // Query extensions
                if (masterDomain.QueryExtensions != null)
                {
                    foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                    {
                        // In/NotIn and BusinessEntityProperty sources get no special handling in
                        // this branch. An extension applies only if its FieldValue is non-blank or
                        // its operator is unary. It then takes either a SilverSession property
                        // value or FieldValue.
                        if (whereAppend.FieldValue.Trim().Length > 0 || IsUnaryOperator(whereAppend.Operator))
                        {
                            // Value from security properties
                            if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                                BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                                if (securityProperty != null)
                                {
                                    rb.AppendFilter(whereAppend.FieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                                }
                            }
                            else
                                rb.AppendFilter(whereAppend.FieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                        }
                    }
                }

                DataSet ods = null;
                // The request URI string is the cache key. Entries stored here are DataSets
                // converted from JSON.
                Uri queryKey = rb.Request();

                SilverDataObjectCache dataObjectCache = null;
                SilverDataObjectCacheItem dataObjectCacheItem = null;

                if (dataObjectCacheController != null)
                {
                    dataObjectCache = dataObjectCacheController.GetCache(masterDomain.Identifier);
                    if (dataObjectCache != null)
                    {
                        dataObjectCacheItem = dataObjectCache.Get(queryKey.ToString());
                    }
                }

                if (dataObjectCacheItem != null)
                {
                    ods = (DataSet)dataObjectCacheItem.Data;
                }
                else
                {
                    try
                    {
                        List<Dictionary<string, object>> json = null;
                        ODataWebClientService dws = new ODataWebClientService(userAccessToken, webClientExceptionHandler);
                        // A null JSON result leaves ods null. Nothing is cached and the error
                        // branch below runs.
                        json = dws.ReadJson(queryKey);

                        if (json != null)
                            ods = DataAdapter.JsonDictionaryToDataSet(json);
                    }
                    catch (OutgoingAuthorizationProblemException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {

                        errors.Add(new Error("SilverLookUpDataObject.SingleValueLookUpRetrieve: [" + lookUp.Configuration.Name + "] " + ex.Message + " - " + rb.Request().ToString()));
                    }

                    // Bijwerken van de cache
                    if (dataObjectCache != null && ods != null)
                    {
                        // Cached whenever a DataSet was produced, without the table-count check
                        // the OLE DB branch applies.
                        dataObjectCache.Add(new SilverDataObjectCacheItem(queryKey.ToString(), ods));
                    }
                }

                if (ods != null && ods.Tables.Count > 0)
                {
                    // Same one-row rule as the OLE DB branch.
                    if (ods.Tables[0].Rows.Count == 1)
                    {
                        if (masterDomain.DisplayCodeColumnName.Length > 0)
                        {
                            lookUp.CodeValue = ods.Tables[0].Rows[0][masterDomain.DisplayCodeColumnName];
                        }

                        // With a ';' list, the listed columns of the row are joined with " - ";
                        // for example "Name;City" on a row with Acme and Paris gives "Acme -
                        // Paris". A single column stores the raw cell value.
                        lookUp.DataValue = masterDomain.DisplayDataColumnName.Contains(";") ? string.Join(" - ", masterDomain.DisplayDataColumnName.Split(';').Select(c => ods.Tables[0].Rows[0][c])) : ods.Tables[0].Rows[0][masterDomain.DisplayDataColumnName];
                        ret = lookUp.DataValueToString;
                    }
                    else
                    {
                        // Here ret stays "" on zero or several rows, whereas the OLE DB branch
                        // returns DataValueToString.
                        lookUp.FieldValue = null;
                        lookUp.CodeValue = null;
                        lookUp.DataValue = null;
                    }
                }
                else
                {
                    errors.Add(new Error("Error retrieving lookup value."));

                    lookUp.FieldValue = null;
                    lookUp.CodeValue = null;
                    lookUp.DataValue = null;
                }
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// Replaces each $$name$$ placeholder with the row's value for column name and leaves
        /// unknown names as written. For example, "$$Code$$ - $$Name$$" on a row with Code 7 and
        /// Name Acme gives "7 - Acme", while "$$Other$$" stays unchanged. The lazy pattern stops at
        /// the first closing $$. Every $ is stripped from the match to get the column name, and
        /// DBNull values become empty text.
        /// </summary>
        private string CalculateDisplayData(string calculateText, DataRow row)
        {
            return Regex.Replace(calculateText, @"\$\$(.*?)\$\$", (match) =>
            {
                string prop = match.Value.Replace("$", "");
                if (row.Table.Columns.Contains(prop))
                {
                    return row[prop].ToString();
                }
                else
                {
                    return match.Value;
                }
            });
        }

        /// <summary>
        /// Fetches the whole lookup list with no selected id, master properties or search filters.
        /// dataKeyOnly limits the select to the key column. Only OleDB, OData and ExactOnline are
        /// routed; any other domain, ESE included, records an error and returns null.
        /// </summary>
        public DataSet RetrieveDataSet(LookUpConfiguration lookUpConfig, bool dataKeyOnly)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return RetrieveOleDB(lookUpConfig, "", null, null, dataKeyOnly);
                case "OData":
                    return RetrieveOData(lookUpConfig, "", null, null, dataKeyOnly);
                case "ExactOnline":
                    return RetrieveOData(lookUpConfig, "", null, null, dataKeyOnly);
                default:
                    errors.Add(new Error(string.Format("SilverLookUpDataObject.RetrieveDataSet: Domain '{0}' not supported", lookUpConfig.Domain)));
                    break;
            }

            return null;
        }

        /// <summary>
        /// Retrieves a dataset using a LookUpConfiguration.
        /// </summary>
        /// <param name="lookUpConfig">The lookup configuration</param>
        /// <param name="selectedID">selectedID of the field.</param>
        /// <param name="masterProperties">Other BusinessEntityProperties that are used in the where clause.</param>
        /// <param name="searchFilters">Optional dictionary of searchfilters, key = propertyName, value = propertyValue</param>
        /// <param name="dataKeyOnly">false = load all properties, data and display; true = only load data</param>
        /// <returns>DataSet</returns>
        public DataSet RetrieveDataSet(LookUpConfiguration lookUpConfig, string selectedID, string masterProperties, List<SilverLookUpFilter> searchFilters, bool dataKeyOnly)
        {
            // Older argument style. OleDB builds its SQL directly from these arguments, while
            // OData and ExactOnline first convert them into SilverLookUpFilters. Unsupported
            // domains record an error and return null.
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return RetrieveOleDB(lookUpConfig, selectedID, masterProperties, searchFilters, dataKeyOnly);
                case "OData":
                    return RetrieveOData(lookUpConfig, selectedID, masterProperties, searchFilters, dataKeyOnly);
                case "ExactOnline":
                    return RetrieveOData(lookUpConfig, selectedID, masterProperties, searchFilters, dataKeyOnly);
                default:
                    errors.Add(new Error(string.Format("SilverLookUpDataObject.RetrieveDataSet: Domain'{0}' not supported", lookUpConfig.Domain)));
                    break;
            }

            return null;
        }

        /// <summary>
        /// Filter-based retrieval. OData always loads the full column set (dataKeyOnly false), and
        /// OleDB orders by the configured order-by extensions.
        /// </summary>
        public DataSet RetrieveDataSet(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return RetrieveOleDB(lookUpConfig, filters);
                case "OData":
                    return RetrieveOData(lookUpConfig, filters, false);
                case "ExactOnline":
                    return RetrieveOData(lookUpConfig, filters, false);
                default:
                    errors.Add(new Error(string.Format("SilverLookUpDataObject.RetrieveDataSet: Domain '{0}' not supported", lookUpConfig.Domain)));
                    break;
            }

            return null;
        }

        /// <summary>
        /// Counts rows under the same configured where extensions and runtime filters that the
        /// filter-based retrieval applies, without a select list, ordering or paging. Unsupported
        /// domains record an error and return 0.
        /// </summary>
        public int RetrieveCount(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return RetrieveOleDbCount(lookUpConfig, filters, null);
                case "OData":
                    return RetrieveODataCount(lookUpConfig, filters);
                case "ExactOnline":
                    return RetrieveODataCount(lookUpConfig, filters);
                default:
                    errors.Add(new Error(string.Format("SilverLookUpDataObject.RetrieveCount: Domain '{0}' not supported", lookUpConfig.Domain)));
                    break;
            }

            return 0;
        }

        public Errors Errors
        {
            get
            {
                // Returns the live collection, so callers that clear or add to it change what this
                // object reports afterwards.
                return errors;
            }
        }

        /// <summary>
        /// Used by the RetrieveOleDB and RetrieveOleDbCount paths. Maps only OleDB and ESE and
        /// returns null for any other domain.
        /// </summary>
        private string GetOleDBConnectionString(LookUpConfiguration lookUpConfig)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return lookUpConfig.Domains.OleDB.ConnectionString;
                case "ESE":
                    return lookUpConfig.Domains.ESE.OleDBConnectionString;
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive match on isnull and isnotnull, which take no value. The operator must
        /// not be null, since ToLower is called on it.
        /// </summary>
        private bool IsUnaryOperator(string searchOperator)
        {
            return (searchOperator.ToLower() == "isnull" || searchOperator.ToLower() == "isnotnull");
        }

        /// <summary>
        /// Case-insensitive match on in and notin, whose values come as a comma-separated list. The
        /// operator must not be null.
        /// </summary>
        private bool IsInOperator(string searchOperator)
        {
            return (searchOperator.ToLower() == "in" || searchOperator.ToLower() == "notin");
        }

        /// <summary>
        /// Used by LookUpRowCount and SingleValueLookUpRetrieve. Besides OleDB and ESE it also maps
        /// the ESERepository and ESCRepository domains, and returns null otherwise.
        /// </summary>
        private string GetOleDBConnectionstring(LookUpConfiguration lookUpConfig)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return lookUpConfig.Domains.OleDB.ConnectionString;
                case "ESE":
                    return lookUpConfig.Domains.ESE.OleDBConnectionString;
                case "ESERepository":
                    return lookUpConfig.Domains.ESERepository.ConnectionString;
                case "ESCRepository":
                    return lookUpConfig.Domains.ESCRepository.ConnectionString;
            }

            return null;
        }

        /// <summary>
        /// The provider type handed to SilverQueryBuilder. qb.OleDBType is later compared with
        /// OLEDBTYPES.MSSQLSERVER to choose how multi-column display data is built. Null for
        /// unknown domains.
        /// </summary>
        private string GetOleDBType(LookUpConfiguration lookUpConfig)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return lookUpConfig.Domains.OleDB.OleDBType;
                case "ESE":
                    return lookUpConfig.Domains.ESE.OleDBType;
                case "ESERepository":
                    return lookUpConfig.Domains.ESERepository.OleDBType;
                case "ESCRepository":
                    return lookUpConfig.Domains.ESCRepository.OleDBType;
            }

            return null;
        }

        /// <summary>
        /// Schema used when qualifying the table name. Null for every domain except OleDB and ESE.
        /// </summary>
        private string GetOleDBSchema(LookUpConfiguration lookUpConfig)
        {
            switch (lookUpConfig.Domain)
            {
                case "OleDB":
                    return lookUpConfig.Domains.OleDB.Schema;
                case "ESE":
                    return lookUpConfig.Domains.ESE.Schema;
            }

            return null;
        }

        private void AppendDataKeyColumn(SilverQueryBuilder qb, LookUpDomainBase lookUpDomainBase)
        {
            // Qualified by column name only, unlike the RetrieveOleDB builders, which also prefix
            // the data source name.
            qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DataKeyColumnName));
        }

        private void AppendDisplayCodeColumn(SilverQueryBuilder qb, LookUpDomainBase lookUpDomainBase)
        {
            // Skipped when no display code column is configured. SingleValueLookUpRetrieve then
            // leaves CodeValue null.
            if (lookUpDomainBase.DisplayCodeColumnName.Length > 0)
            {
                qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DisplayCodeColumnName));
            }
        }

        /// <summary>
        /// Produces one aliased display expression. On SQL Server, a ';' list such as "Name;City"
        /// becomes (CAST(Name AS VARCHAR) + ' - ' + CAST(City AS VARCHAR)) COLLATE
        /// DATABASE_DEFAULT, with each name qualified. Other providers select only the first listed
        /// column, qualified with the data source name. The expression is selected under
        /// DisplayDataColumnAlias, which readers of the row use.
        /// </summary>
        private void AppendDisplayDataColumn(SilverQueryBuilder qb, LookUpDomainBase lookUpDomainBase)
        {
            if (lookUpDomainBase.DisplayDataColumnName.Length > 0)
            {
                string column = "";
                if (lookUpDomainBase.DisplayDataColumnName.Contains(";"))
                {
                    if (qb.OleDBType == OLEDBTYPES.MSSQLSERVER)
                    {
                        foreach (string c in lookUpDomainBase.DisplayDataColumnName.Split(';'))
                        {
                            if (column.Length > 0)
                                column += " + ' - ' + ";
                            column += string.Format("CAST({0} AS VARCHAR)", qb.SQLNameQualifier.QualifyColumnName(c));
                        }
                        // COLLATE DATABASE_DEFAULT gives the concatenated text the database's
                        // default collation, whatever the source columns use.
                        column = "(" + column + ") COLLATE DATABASE_DEFAULT";
                    }
                    else
                    {
                        column = qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DataSourceName, lookUpDomainBase.DisplayDataColumnName.Split(';')[0]);
                    }
                }
                else
                {
                    column = qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DisplayDataColumnName);
                }

                qb.AppendSelect(column + " AS " + qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DisplayDataColumnAlias));
            }
        }

        private void AppendQueryExtensionColumns(SilverQueryBuilder qb, LookUpDomainBase lookUpDomainBase)
        {
            // Adds each configured select extension column. Adds nothing when QueryExtensions is
            // null.
            if (lookUpDomainBase.QueryExtensions != null)
            {
                foreach (LookUpQueryExtensionsSelectAppend selectAppend in lookUpDomainBase.QueryExtensions.Select.Appends)
                {
                    qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(selectAppend.FieldName));
                }
            }
        }

        #region RetrieveOleDB

        /// <summary>
        /// Older SQL retrieval driven by loose arguments instead of SilverLookUpFilters.
        /// QueryExtensions and its Select, OrderBy and Where lists are dereferenced without null
        /// checks and must exist. A constant where extension with no value makes it return null
        /// without recording an error. A failing query records only the exception message.
        /// </summary>
        private DataSet RetrieveOleDB(LookUpConfiguration lookUpConfig, string selectedID, string masterProperties, List<SilverLookUpFilter> searchFilters, bool dataKeyOnly)
        {
            DataSet ds = null;
            // Cleared when a where extension with no value function has a blank FieldValue. The
            // query is still built but not executed.
            bool doRetrieve = true;

            LookUpDomainBase masterDomain = lookUpConfig.LookUpDomainBase;
            SilverQueryBuilder qb = new SilverQueryBuilder(GetOleDBType(lookUpConfig));

            qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, masterDomain.DataKeyColumnName));

            // With dataKeyOnly only the table-qualified key column is selected, and ordering is
            // skipped later.
            if (!dataKeyOnly)
            {
                if (masterDomain.DisplayCodeColumnName.Length > 0)
                {
                    qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, masterDomain.DisplayCodeColumnName));
                }

                if (masterDomain.DisplayDataColumnName.Length > 0)
                {
                    // Display Data
                    string column = "";
                    // Same display data expression as AppendDisplayDataColumn, except that every
                    // column here is qualified with the data source name.
                    if (masterDomain.DisplayDataColumnName.Contains(";"))
                    {
                        if (qb.OleDBType == OLEDBTYPES.MSSQLSERVER)
                        {
                            foreach (string c in masterDomain.DisplayDataColumnName.Split(';'))
                            {
                                if (column.Length > 0)
                                    column += " + ' - ' + ";
                                column += string.Format("CAST({0} AS VARCHAR)", qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, c));
                            }
                            column = "(" + column + ") COLLATE DATABASE_DEFAULT";
                        }
                        else
                        {
                            column = qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, masterDomain.DisplayDataColumnName.Split(';')[0]);
                        }
                    }
                    else
                    {
                        column = qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, masterDomain.DisplayDataColumnName);
                    }

                    qb.AppendSelect(column + " AS " + qb.SQLNameQualifier.QualifyColumnName(masterDomain.DisplayDataColumnAlias));
                }

                // Query extensions
                foreach (LookUpQueryExtensionsSelectAppend selectAppend in masterDomain.QueryExtensions.Select.Appends)
                {
                    qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, selectAppend.FieldName));
                }

                // Query extensions
                foreach (LookUpQueryExtensionsOrderByAppend orderBy in masterDomain.QueryExtensions.OrderBy.Appends)
                {
                    // Order-by fields are also added to the select list, matching the ORDER BY
                    // appended further down.
                    qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, orderBy.FieldName));
                }
            }

            qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(GetOleDBSchema(lookUpConfig), masterDomain.DataSourceName));

            // Query extensions
            if (masterProperties != null && masterProperties.Length > 0)
            {
                // masterProperties has the form "name:value;name:value". The whole string is
                // lowercased, so names match case-insensitively, but values also reach the WHERE
                // clause in lower case; for example "Region:EU" filters on "eu".
                string[] masterPropertyValues = masterProperties.ToLower().Split(';');

                foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                {
                    string fieldName = qb.SQLNameQualifier.QualifyColumnName(whereAppend.FieldName);
                    string fieldValue = whereAppend.FieldValue;

                    if (IsUnaryOperator(whereAppend.Operator))
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, null, whereAppend.Operator);
                    }
                    else if (IsInOperator(whereAppend.Operator))
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.InValues.Split(','), whereAppend.Operator);
                    }
                    else if (whereAppend.FieldValueFunction.Trim().Length > 0)
                    {
                        // Value from masterDomain
                        if (whereAppend.FieldValueFunction.StartsWith("BusinessEntityProperty:"))
                        {
                            // The function name is lowercased to match the lowercased entries. The
                            // first entry starting with "name:" supplies the value. Without a
                            // matching entry this extension adds no condition, but retrieval still
                            // proceeds.
                            string masterPropertyName = whereAppend.FieldValueFunction.Replace("BusinessEntityProperty:", "").ToLower();
                            foreach (string masterPropertyValue in masterPropertyValues)
                            {
                                if (masterPropertyValue.StartsWith(masterPropertyName + ":"))
                                {
                                    // The value is everything after "name:", so it may itself
                                    // contain ':'.
                                    qb.AppendWhere(fieldName, whereAppend.DataType, masterPropertyValue.Substring(masterPropertyName.Length + 1), whereAppend.Operator);
                                    break;
                                }
                            }
                        }
                        // Value from security properties
                        else if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Session lookups match the mapping name case-sensitively. A missing
                            // property, or a function with neither known prefix, adds no condition
                            // and does not stop retrieval.
                            string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                            BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                            if (securityProperty != null)
                            {
                                qb.AppendWhere(fieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                            }
                        }
                    }
                    else if (fieldValue.Length > 0)
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, fieldValue, whereAppend.Operator);
                    }
                    else
                    {
                        // A constant extension with an empty value blocks the whole query, and the
                        // method returns null.
                        doRetrieve = false;
                    }
                }
            }
            else
            {
                // Without master properties the same rules apply, except that
                // BusinessEntityProperty functions are not evaluated at all and add no condition.
                foreach (LookUpQueryExtensionsWhereAppend whereAppend in masterDomain.QueryExtensions.Where.Appends)
                {
                    string fieldName = qb.SQLNameQualifier.QualifyColumnName(whereAppend.FieldName);
                    string fieldValue = whereAppend.FieldValue;

                    if (IsUnaryOperator(whereAppend.Operator))
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, null, whereAppend.Operator);
                    }
                    else if (IsInOperator(whereAppend.Operator))
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.InValues.Split(','), whereAppend.Operator);
                    }
                    else if (whereAppend.FieldValueFunction.Trim().Length > 0)
                    {
                        // Value from security properties
                        if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                        {
                            string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                            BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                            if (securityProperty != null)
                            {
                                qb.AppendWhere(fieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                            }
                        }
                    }
                    else if (fieldValue.Length > 0)
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, fieldValue, whereAppend.Operator);
                    }
                    else
                    {
                        doRetrieve = false;
                    }
                }

            }

            if (selectedID != null && selectedID.Length > 0)
            {
                // A non-empty selectedID restricts the result to that key, typed with the key's
                // configured data type.
                qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, masterDomain.DataKeyColumnName), masterDomain.DataKeyDataType, selectedID, "EQ");
            }

            // Search filters
            if (searchFilters != null && searchFilters.Count > 0)
            {
                foreach (SilverLookUpFilter filter in searchFilters)
                {
                    // Search filters are compared as strings whatever the column's real type,
                    // using each filter's own operator. The property name is qualified without the
                    // table name.
                    qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(filter.PropertyName), "string", filter.PropertyValue, filter.Operator);
                }
            }

            if (!dataKeyOnly)
            {
                foreach (LookUpQueryExtensionsOrderByAppend orderBy in masterDomain.QueryExtensions.OrderBy.Appends)
                {
                    // Only configured order-by extensions are used here. They are skipped when
                    // dataKeyOnly is set.
                    qb.AppendOrderBy(qb.SQLNameQualifier.QualifyColumnName(masterDomain.DataSourceName, orderBy.FieldName), orderBy.Direction == QueryOrderByDirections.Asc ? "ASC" : "DESC");
                }
            }

            if (doRetrieve)
            {
                try
                {
                    // Dataset uitlezen
                    OleDbConnection myConnection = new OleDbConnection(GetOleDBConnectionString(lookUpConfig));
                    OleDbCommand myCommand = new OleDbCommand(qb.SQL, myConnection);

                    myConnection.Open();

                    OleDbDataAdapter da = new OleDbDataAdapter(myCommand);
                    ds = new DataSet();
                    da.Fill(ds);

                    myConnection.Close();
                }
                catch (Exception ex)
                {
                    // Only the message is kept, without the SQL. ds may come back as an empty
                    // DataSet when Fill itself failed.
                    this.Errors.Add(new Error(ex.Message));
                }
            }

            return ds;
        }

        private DataSet RetrieveOleDB(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters)
        {
            // Uses the configured order-by extensions, because no explicit order-by list is given.
            return RetrieveOleDB(lookUpConfig, filters, null);
        }

        private DataSet RetrieveOleDB(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters, SilverLookUpOrderByList orderByList)
        {            
            // Cleared first, so afterwards Errors holds only this call's problems. Configuration
            // errors thrown by BuildOleDbLookupQuery are caught below, so failure always shows up
            // as null plus Errors.
            Errors.Clear();
            try
            {
                SilverQueryBuilder qb;
                bool doRetrieve = true;

                qb = BuildOleDbLookupQuery(lookUpConfig, filters, orderByList, out doRetrieve);

                if (!doRetrieve)
                {
                    // Missing required filter values are reported as an error here, unlike the
                    // older RetrieveOleDB, which returns null silently.
                    this.Errors.Add(new Error("Lookup filters are incomplete."));
                    return null;
                }

                // The using blocks close and dispose the connection, command and adapter even when
                // Open or Fill throws.
                using (OleDbConnection myConnection = new OleDbConnection(GetOleDBConnectionString(lookUpConfig)))
                {
                    using (OleDbCommand myCommand = new OleDbCommand(qb.SQL, myConnection))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(myCommand))
                        {
                            DataSet ds = new DataSet();
                            myConnection.Open();
                            da.Fill(ds);
                            return ds;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Errors.Add(new Error(ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Builds the complete SELECT for a filter-based OLE DB lookup, in this order: top, select
        /// list (aggregate or plain), from, configured where extensions, runtime search filters,
        /// order by, then paging. doRetrieve comes back false when a required value is missing.
        /// Invalid configuration throws InvalidOperationException. QueryExtensions with its Where,
        /// Select and OrderBy lists must be present.
        /// </summary>
        private SilverQueryBuilder BuildOleDbLookupQuery(
            LookUpConfiguration lookUpConfig,
            SilverLookUpFilters filters,
            SilverLookUpOrderByList orderByList,
            out bool doRetrieve)
        {
            doRetrieve = true;
            if (filters == null) filters = new SilverLookUpFilters();

            // Configuration loading errors stop the build before any SQL is produced. Their HTML
            // rendering becomes the exception message.
            if (lookUpConfig.Errors.Count > 0)
            {
                throw new InvalidOperationException(lookUpConfig.Errors.ToHtmlString());
            }

            LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;
            SilverQueryBuilder qb = new SilverQueryBuilder(GetOleDBType(lookUpConfig));

            if (filters != null)
            {
                // A positive MaxRows caps the rows through Top; zero or a negative value means no
                // cap.
                if (filters.MaxRows > 0)
                {
                    qb.Top = filters.MaxRows;
                }
            }

            // An explicit order-by list replaces the configured order-by extensions for the ORDER
            // BY clause. The plain select list below still adds the configured order-by fields.
            IEnumerable<LookUpQueryExtensionsOrderByAppend> orderByColumns =
                orderByList != null
                    ? orderByList.OrderByList
                    : lookUpDomainBase.QueryExtensions.OrderBy.Appends;

            #region Select
            // Aggregate lookups select grouping columns and aggregate expressions instead of key
            // and display columns. They need at least one aggregate column and no configuration
            // errors.
            if (lookUpConfig.LookupType == LookupType.Aggregate)
            {
                LookUpQueryExtensionsAggregate aggregate = lookUpDomainBase.QueryExtensions.Aggregate;

                if (aggregate == null ||
                    aggregate.Columns == null ||
                    aggregate.Columns.Count == 0)
                {
                    throw new InvalidOperationException(
                        "Aggregate requires at least one column.");
                }

                if (aggregate.Errors.Count > 0)
                {
                    throw new InvalidOperationException(
                        aggregate.Errors.ToHtmlString());
                }

                // One case-insensitive name set covers both grouping columns and aggregate
                // aliases. Grouping on "Country" with an aggregate alias "country" therefore
                // collides and throws below.
                HashSet<string> outputNames =
                    new HashSet<string>(
                        StringComparer.OrdinalIgnoreCase);

                LookUpQueryExtensionsGroupBy groupBy =
                    lookUpDomainBase.QueryExtensions.GroupBy;

                if (groupBy != null)
                {
                    if (groupBy.Errors.Count > 0)
                    {
                        throw new InvalidOperationException(
                            groupBy.Errors.ToHtmlString());
                    }

                    foreach (LookUpQueryExtensionsGroupByColumn groupByColumn in
                        groupBy.Columns)
                    {
                        // A null, erroneous, blank or '*' grouping column throws before any
                        // grouping is added.
                        if (groupByColumn == null ||
                            groupByColumn.Errors.Count > 0 ||
                            string.IsNullOrWhiteSpace(groupByColumn.FieldName) ||
                            groupByColumn.FieldName.Trim() == "*")
                        {
                            throw new InvalidOperationException(
                                "Invalid grouping column configuration.");
                        }

                        // A grouping column repeated under any casing is grouped only once,
                        // because Add returns false for the repeat.
                        if (outputNames.Add(groupByColumn.FieldName.Trim()))
                        {
                            qb.AppendGroupBy(
                                lookUpDomainBase.DataSourceName,
                                groupByColumn.FieldName);
                        }
                    }
                }

                foreach (LookUpQueryExtensionsAggregateColumn aggregateColumn in
                    aggregate.Columns)
                {
                    if (aggregateColumn == null ||
                        aggregateColumn.Errors.Count > 0)
                    {
                        throw new InvalidOperationException(
                            "Invalid aggregate column configuration.");
                    }

                    // Aliases must be non-blank and must not repeat a grouping column or an
                    // earlier alias. Comparison is trimmed and case-insensitive.
                    if (string.IsNullOrWhiteSpace(aggregateColumn.Alias) ||
                        !outputNames.Add(aggregateColumn.Alias.Trim()))
                    {
                        throw new InvalidOperationException(
                            "Aggregate aliases must be nonempty, unique, and different from grouping column names.");
                    }

                    // Each aggregate is added with its function, table-qualified source field and
                    // alias. The alias is how ordering and result columns refer to it.
                    qb.AppendAggregate(
                        aggregateColumn.Function,
                        lookUpDomainBase.DataSourceName,
                        aggregateColumn.FieldName,
                        aggregateColumn.Alias);
                }
            }
            else
            {
                // Plain lookups select the key, the optional display code, the display data
                // expression under its alias, the select extensions and the configured order-by
                // fields. Each is qualified with the data source name.
                qb.AppendSelect(
                    qb.SQLNameQualifier.QualifyColumnName(
                        lookUpDomainBase.DataSourceName,
                        lookUpDomainBase.DataKeyColumnName));

                if (lookUpDomainBase.DisplayCodeColumnName.Length > 0)
                {
                    qb.AppendSelect(
                        qb.SQLNameQualifier.QualifyColumnName(
                            lookUpDomainBase.DataSourceName,
                            lookUpDomainBase.DisplayCodeColumnName));
                }

                if (lookUpDomainBase.DisplayDataColumnName.Length > 0)
                {
                    string displayDataColumn = "";

                    // Same SQL Server concatenation and first-column fallback as
                    // AppendDisplayDataColumn, with each column table-qualified.
                    if (lookUpDomainBase.DisplayDataColumnName.Contains(";"))
                    {
                        if (qb.OleDBType == OLEDBTYPES.MSSQLSERVER)
                        {
                            foreach (string columnName in
                                lookUpDomainBase.DisplayDataColumnName.Split(';'))
                            {
                                if (displayDataColumn.Length > 0)
                                {
                                    displayDataColumn += " + ' - ' + ";
                                }

                                displayDataColumn +=
                                    string.Format(
                                        "CAST({0} AS VARCHAR)",
                                        qb.SQLNameQualifier.QualifyColumnName(
                                            lookUpDomainBase.DataSourceName,
                                            columnName));
                            }

                            displayDataColumn =
                                "(" + displayDataColumn +
                                ") COLLATE DATABASE_DEFAULT";
                        }
                        else
                        {
                            displayDataColumn =
                                qb.SQLNameQualifier.QualifyColumnName(
                                    lookUpDomainBase.DataSourceName,
                                    lookUpDomainBase
                                        .DisplayDataColumnName
                                        .Split(';')[0]);
                        }
                    }
                    else
                    {
                        displayDataColumn =
                            qb.SQLNameQualifier.QualifyColumnName(
                                lookUpDomainBase.DataSourceName,
                                lookUpDomainBase.DisplayDataColumnName);
                    }

                    qb.AppendSelect(
                        displayDataColumn +
                        " AS " +
                        qb.SQLNameQualifier.QualifyColumnName(
                            lookUpDomainBase.DisplayDataColumnAlias));
                }

                foreach (LookUpQueryExtensionsSelectAppend selectAppend in
                    lookUpDomainBase.QueryExtensions.Select.Appends)
                {
                    qb.AppendSelect(
                        qb.SQLNameQualifier.QualifyColumnName(
                            lookUpDomainBase.DataSourceName,
                            selectAppend.FieldName));
                }

                foreach (LookUpQueryExtensionsOrderByAppend orderBy in
                    lookUpDomainBase.QueryExtensions.OrderBy.Appends)
                {
                    // Configured order-by fields are selected even when an explicit order-by list
                    // drives the ORDER BY clause.
                    qb.AppendSelect(
                        qb.SQLNameQualifier.QualifyColumnName(
                            lookUpDomainBase.DataSourceName,
                            orderBy.FieldName));
                }
            }
            #endregion

            qb.AppendFrom(
                qb.SQLNameQualifier.QualifyTableName(
                    GetOleDBSchema(lookUpConfig),
                    lookUpDomainBase.DataSourceName));

            #region Query extensions: where
            // Configured where extensions come first. A missing SilverSession property or a blank
            // constant sets doRetrieve false. A BusinessEntityProperty function without a matching
            // runtime filter just drops the condition. A function with neither prefix adds
            // nothing.
            foreach (LookUpQueryExtensionsWhereAppend whereAppend in
                lookUpDomainBase.QueryExtensions.Where.Appends)
            {
                string fieldName =
                    qb.SQLNameQualifier.QualifyColumnName(
                        whereAppend.FieldName);

                string fieldValue = whereAppend.FieldValue;

                if (IsUnaryOperator(whereAppend.Operator))
                {
                    qb.AppendWhere(
                        fieldName,
                        whereAppend.DataType,
                        null,
                        whereAppend.Operator);
                }
                else if (IsInOperator(whereAppend.Operator))
                {
                    // For In/NotIn, a runtime filter whose PropertyName equals the extension's
                    // field name overrides the configured InValues. Both sources are split on
                    // commas without trimming.
                    SilverLookUpFilter filter =
                        filters.Find(p =>
                            p.PropertyName == whereAppend.FieldName);

                    if (filter != null)
                    {
                        qb.AppendWhere(
                            fieldName,
                            whereAppend.DataType,
                            filter.PropertyValue.Split(','),
                            whereAppend.Operator);
                    }
                    else
                    {
                        qb.AppendWhere(
                            fieldName,
                            whereAppend.DataType,
                            whereAppend.InValues.Split(','),
                            whereAppend.Operator);
                    }
                }
                else if (whereAppend.FieldValueFunction.Trim().Length > 0)
                {
                    if (whereAppend.FieldValueFunction.StartsWith(
                        "BusinessEntityProperty:"))
                    {
                        // The runtime filter must be named with the full function text, for
                        // example "BusinessEntityProperty:CustomerId", matched case-sensitively.
                        SilverLookUpFilter filter =
                            filters.Find(p =>
                                p.PropertyName ==
                                whereAppend.FieldValueFunction);

                        if (filter != null)
                        {
                            qb.AppendWhere(
                                fieldName,
                                whereAppend.DataType,
                                filter.PropertyValue,
                                whereAppend.Operator);
                        }
                    }
                    else if (
                        whereAppend.FieldValueFunction.StartsWith(
                            "SilverSession.",
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                        string securityPropertyName =
                            whereAppend.FieldValueFunction.Substring(
                                "SilverSession.".Length);

                        // Mapping names match case-sensitively. A missing property blocks
                        // retrieval instead of dropping the condition.
                        BusinessEntityProperty securityProperty =
                            securityProperties.Find(p =>
                                p.Mapping.PropertyName ==
                                securityPropertyName);

                        if (securityProperty != null)
                        {
                            qb.AppendWhere(
                                fieldName,
                                whereAppend.DataType,
                                securityProperty.Value,
                                whereAppend.Operator);
                        }
                        else
                        {
                            doRetrieve = false;
                        }
                    }
                }
                else if (fieldValue.Length > 0)
                {
                    qb.AppendWhere(
                        fieldName,
                        whereAppend.DataType,
                        fieldValue,
                        whereAppend.Operator);
                }
                else
                {
                    doRetrieve = false;
                }
            }
            #endregion

            #region Search filters
            // Runtime filters apply here only when PropertyName exactly equals the key, display
            // code or display data column name. Any other filter is ignored by this loop. Key and
            // code filters use their configured data types; display data filters are compared as
            // strings.
            if (filters != null)
            {
                foreach (SilverLookUpFilter filter in filters)
                {
                    if (filter.PropertyName ==
                        lookUpDomainBase.DataKeyColumnName)
                    {
                        qb.AppendWhere(
                            qb.SQLNameQualifier.QualifyColumnName(
                                lookUpDomainBase.DataSourceName,
                                lookUpDomainBase.DataKeyColumnName),
                            lookUpDomainBase.DataKeyDataType,
                            filter.PropertyValue,
                            filter.Operator);
                    }
                    else if (filter.PropertyName ==
                        lookUpDomainBase.DisplayCodeColumnName)
                    {
                        qb.AppendWhere(
                            qb.SQLNameQualifier.QualifyColumnName(
                                lookUpDomainBase.DataSourceName,
                                lookUpDomainBase.DisplayCodeColumnName),
                            lookUpDomainBase.DisplayCodeDataType,
                            filter.PropertyValue,
                            filter.Operator);
                    }
                    else if (filter.PropertyName ==
                        lookUpDomainBase.DisplayDataColumnName)
                    {
                        qb.AppendWhere(
                            qb.SQLNameQualifier.QualifyColumnName(
                                lookUpDomainBase.DataSourceName,
                                lookUpDomainBase.DisplayDataColumnName),
                            "string",
                            filter.PropertyValue,
                            filter.Operator);
                    }
                }
            }
            #endregion

            #region OrderBy
            foreach (LookUpQueryExtensionsOrderByAppend orderBy in
                orderByColumns)
            {
                // In aggregate lookups each ordering field must name an aggregate alias or a
                // grouping column, compared case-insensitively. An alias wins when both match, and
                // the flag passed on is true for descending.
                if (lookUpConfig.LookupType == LookupType.Aggregate)
                {
                    LookUpQueryExtensionsAggregateColumn aggregateColumn =
                        lookUpDomainBase.QueryExtensions
                            .Aggregate
                            .Columns
                            .Find(item =>
                                string.Equals(
                                    item.Alias,
                                    orderBy.FieldName,
                                    StringComparison.OrdinalIgnoreCase));

                    // With no GroupBy configured the null-conditional yields null, so only aliases
                    // can satisfy the check.
                    LookUpQueryExtensionsGroupByColumn groupColumn =
                        lookUpDomainBase.QueryExtensions
                            .GroupBy?
                            .Columns
                            .Find(item =>
                                string.Equals(
                                    item.FieldName,
                                    orderBy.FieldName,
                                    StringComparison.OrdinalIgnoreCase));

                    if (aggregateColumn == null && groupColumn == null)
                    {
                        throw new InvalidOperationException(
                            "Aggregate ordering must reference an aggregate alias or grouping column.");
                    }

                    qb.AppendAggregateOrderBy(
                        aggregateColumn?.Alias ?? groupColumn.FieldName,
                        orderBy.Direction != QueryOrderByDirections.Asc);
                }
                else
                {
                    // Plain lookups order by the table-qualified field with ASC or DESC.
                    qb.AppendOrderBy(
                        qb.SQLNameQualifier.QualifyColumnName(
                            lookUpDomainBase.DataSourceName,
                            orderBy.FieldName),
                        orderBy.Direction == QueryOrderByDirections.Asc
                            ? "ASC"
                            : "DESC");
                }
            }
            #endregion

            #region Paging
            // Skip, PageSize and PageNumber are copied to the builder only when positive. A null
            // or non-positive value leaves the builder's default.
            if (filters?.Skip > 0)
            {
                qb.Offset = filters.Skip;
            }

            if (filters?.PageSize > 0)
            {
                qb.PageSize = filters.PageSize;
            }

            if (filters?.PageNumber > 0)
            {
                qb.PageNumber = filters.PageNumber;
            }
            #endregion

            return qb;
        }

        /// <summary>
        /// Executes the same lookup query shape as RetrieveOleDB,
        /// but returns only COUNT(*) for Skip/Take pagination.
        /// </summary>
        private int RetrieveOleDbCount(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters, SilverLookUpOrderByList orderByList)
        {
            // Stays 0 when a required value is missing, when the query fails, or when the scalar
            // is null or DBNull.
            int totalCount = 0;
            bool doRetrieve = true;

            LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;

            // No select list is appended for plain lookups. The builder's CountQuery provides the
            // count statement over the FROM and WHERE built below.
            SilverQueryBuilder qb = new SilverQueryBuilder(GetOleDBType(lookUpConfig));

            // Internal count query:
            // SELECT COUNT(*) FROM ...

            qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(GetOleDBSchema(lookUpConfig), lookUpDomainBase.DataSourceName));

            #region Query extensions: where

            // Repeats the where-extension rules of BuildOleDbLookupQuery, including when
            // doRetrieve is cleared. A change to either copy must be mirrored in the other, or
            // counts and pages will disagree.
            foreach (LookUpQueryExtensionsWhereAppend whereAppend in lookUpDomainBase.QueryExtensions.Where.Appends)
            {
                string fieldName = qb.SQLNameQualifier.QualifyColumnName(whereAppend.FieldName);

                if (IsUnaryOperator(whereAppend.Operator))
                {
                    qb.AppendWhere(fieldName, whereAppend.DataType, null, whereAppend.Operator);
                }
                else if (IsInOperator(whereAppend.Operator))
                {
                    // filters may be null here. In/NotIn then fall back to InValues, and
                    // BusinessEntityProperty conditions are dropped.
                    SilverLookUpFilter filter = filters?.Find(item => item.PropertyName == whereAppend.FieldName);

                    if (filter != null)
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, filter.PropertyValue.Split(','), whereAppend.Operator);
                    }
                    else
                    {
                        qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.InValues.Split(','), whereAppend.Operator);
                    }
                }
                else if (whereAppend.FieldValueFunction.Trim().Length > 0)
                {
                    if (whereAppend.FieldValueFunction.StartsWith("BusinessEntityProperty:"))
                    {
                        SilverLookUpFilter filter = filters?.Find(item => item.PropertyName == whereAppend.FieldValueFunction);

                        if (filter != null)
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, filter.PropertyValue, whereAppend.Operator);
                        }
                    }
                    else if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                        BusinessEntityProperty securityProperty = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);

                        if (securityProperty != null)
                        {
                            qb.AppendWhere(fieldName, whereAppend.DataType, securityProperty.Value, whereAppend.Operator);
                        }
                        else
                        {
                            doRetrieve = false;
                        }
                    }
                }
                else if (whereAppend.FieldValue.Length > 0)
                {
                    qb.AppendWhere(fieldName, whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
                }
                else
                {
                    doRetrieve = false;
                }
            }

            #endregion

            #region Search filters

            // Same exact-name matching against key, display code and display data columns as the
            // data query.
            if (filters != null)
            {
                foreach (SilverLookUpFilter filter in filters)
                {
                    if (filter.PropertyName == lookUpDomainBase.DataKeyColumnName)
                    {
                        qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DataSourceName, lookUpDomainBase.DataKeyColumnName), lookUpDomainBase.DataKeyDataType, filter.PropertyValue, filter.Operator);
                    }
                    else if (filter.PropertyName == lookUpDomainBase.DisplayCodeColumnName)
                    {
                        qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DataSourceName, lookUpDomainBase.DisplayCodeColumnName), lookUpDomainBase.DisplayCodeDataType, filter.PropertyValue, filter.Operator);
                    }
                    else if (filter.PropertyName == lookUpDomainBase.DisplayDataColumnName)
                    {
                        qb.AppendWhere(qb.SQLNameQualifier.QualifyColumnName(lookUpDomainBase.DataSourceName, lookUpDomainBase.DisplayDataColumnName), "string", filter.PropertyValue, filter.Operator);
                    }
                }
            }

            #endregion

            // Missing required values return 0 without recording an error, whereas the data query
            // records "Lookup filters are incomplete."
            if (!doRetrieve)
            {
                return totalCount;
            }

            // An aggregate lookup gives one row per group (one row when nothing is grouped), so its
            // groups are counted.
            string countQuery = qb.CountQuery;
            // For aggregate lookups the grouped query is rebuilt as a COUNT(*) per group and
            // wrapped, so the outer COUNT(*) counts groups. For example, three distinct countries
            // give 3. Aggregate expressions themselves are not needed for that.
            if (lookUpConfig.LookupType == LookupType.Aggregate)
            {
                qb.AppendSelect("COUNT(*) AS RowsInGroup");
                foreach (LookUpQueryExtensionsGroupByColumn groupByColumn in lookUpDomainBase.QueryExtensions.GroupBy?.Columns ?? new List<LookUpQueryExtensionsGroupByColumn>())
                {
                    qb.AppendGroupBy(lookUpDomainBase.DataSourceName, groupByColumn.FieldName);
                }
                // SQL Server requires an alias on a derived table in FROM; Groups fills that role.
                countQuery = "SELECT COUNT(*) FROM (" + qb.SQL + ") AS Groups";
            }

            try
            {
                using (OleDbConnection connection = new OleDbConnection(GetOleDBConnectionString(lookUpConfig)))
                {
                    using (OleDbCommand command = new OleDbCommand(countQuery, connection))
                    {
                        connection.Open();

                        // ExecuteScalar returns the first column of the first row of the count
                        // query.
                        object result = command.ExecuteScalar();

                        if (result != null && result != DBNull.Value)
                        {
                            // Convert.ToInt32 accepts whichever numeric type the provider returns,
                            // unlike the direct int cast in LookUpRowCount.
                            totalCount = Convert.ToInt32(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Errors.Add(new Error(ex.Message));
            }

            return totalCount;
        }

        #endregion RetrieveOleDB

        /// <summary>
        /// Looks the token up by domain string and domain identifier. Returns null when no provider
        /// was supplied.
        /// </summary>
        private SilverUserAccessToken GetUserAccessToken(BaseEntityPropertyLookUp lookUp)
        {
            if (userAccessTokenProvider != null)
            {
                return userAccessTokenProvider.GetUserAccessToken(lookUp.Configuration.Domain, lookUp.Configuration.LookUpDomainBase.Identifier);
            }

            return null;
        }

        /// <summary>
        /// ExactOnline lookups must name a data source found in ExactOnlineCatalog.Current whose
        /// methods include GET in any casing; otherwise InvalidOperationException is thrown. The
        /// root then comes from the ExactOnline domain settings. Every other domain uses the OData
        /// domain's ServiceRootURL.
        /// </summary>
        private static string GetODataServiceRoot(LookUpConfiguration configuration)
        {
            if (configuration.Domain == "ExactOnline")
            {
                ExactOnlineEndpoint endpoint = ExactOnlineCatalog.Current.Find(configuration.LookUpDomainBase.DataSourceName);

                if (endpoint == null || !endpoint.Methods.Contains("GET", StringComparer.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("ExactOnline lookup '" + configuration.Name + "' must use a GET endpoint from the catalogue.");
                }

                return configuration.Domains.ExactOnline.ServiceRootURL;
            }

            return configuration.Domains.OData.ServiceRootURL;
        }

        private void AppendDataKeyColumn(SilverODataRequestBuilder rb, LookUpDomainBase lookUpDomainBase)
        {
            // OData select names are passed through as configured, with no table qualification.
            rb.AppendSelect(lookUpDomainBase.DataKeyColumnName);
        }

        private void AppendDisplayCodeColumn(SilverODataRequestBuilder rb, LookUpDomainBase lookUpDomainBase)
        {
            if (lookUpDomainBase.DisplayCodeColumnName.Length > 0)
            {
                rb.AppendSelect(lookUpDomainBase.DisplayCodeColumnName);
            }
        }

        private void AppendDisplayDataColumn(SilverODataRequestBuilder rb, LookUpDomainBase lookUpDomainBase)
        {
            // A ';' list is selected as separate properties. Joining them for display happens
            // after the response is read.
            if (lookUpDomainBase.DisplayDataColumnName.Length > 0)
            {
                if (lookUpDomainBase.DisplayDataColumnName.Contains(";"))
                {
                    foreach (string c in lookUpDomainBase.DisplayDataColumnName.Split(';'))
                    {
                        rb.AppendSelect(c);
                    }
                }
                else
                {
                    rb.AppendSelect(lookUpDomainBase.DisplayDataColumnName);
                }
            }
        }

        private void AppendQueryExtensionColumns(SilverODataRequestBuilder rb, LookUpDomainBase lookUpDomainBase)
        {
            // Adds each select extension property. Adds nothing when QueryExtensions is null.
            if (lookUpDomainBase.QueryExtensions != null)
            {
                foreach (LookUpQueryExtensionsSelectAppend selectAppend in lookUpDomainBase.QueryExtensions.Select.Appends)
                {
                    rb.AppendSelect(selectAppend.FieldName);
                }
            }
        }

        #region RetrieveOData

        /// <summary>
        /// Converts the older arguments into one SilverLookUpFilters list and delegates. Search
        /// filters are copied, and a non-blank selectedID becomes an EQ filter on the data key
        /// column. Matching master properties become filters named by their BusinessEntityProperty
        /// function.
        /// </summary>
        DataSet RetrieveOData(LookUpConfiguration lookUpConfig, string selectedID, string masterProperties, List<SilverLookUpFilter> searchFilters, bool dataKeyOnly)
        {
            SilverLookUpFilters filters = new SilverLookUpFilters();

            if (searchFilters != null)
            {
                filters.AddRange(searchFilters);
            }

            LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;

            // QueryExtensions - Where - SelectedID
            if (!string.IsNullOrWhiteSpace(selectedID))
            {
                // Named after the key column, so the configured or runtime filter pass picks it up
                // and types it with DataKeyDataType.
                filters.Add(new SilverLookUpFilter(lookUpDomainBase.DataKeyColumnName, selectedID, "EQ"));
            }

            AddMasterPropertyFilters(lookUpDomainBase, masterProperties, filters);

            return RetrieveOData(lookUpConfig, filters, dataKeyOnly);
        }

        /// <summary>
        /// Filter-based OData retrieval. Errors is cleared first. Builder validation failures,
        /// incomplete filters, service errors and other exceptions all yield null with Errors
        /// filled. Authorization problems are rethrown.
        /// </summary>
        DataSet RetrieveOData(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters, bool dataKeyOnly)
        {
            Errors.Clear();
            if (filters == null) filters = new SilverLookUpFilters();

            try
            {
                SilverODataRequestBuilder requestBuilder;
                bool doRetrieve;

                requestBuilder = BuildODataLookupRequest(lookUpConfig, filters, dataKeyOnly, countOnly: false, out doRetrieve);

                if (!doRetrieve)
                {
                    Errors.Add(new Error("Lookup filters are incomplete."));
                    return null;
                }

                LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;

                // The token may be null for plain OData domains. For ExactOnline the check on the
                // next line throws when it is null or unsuitable.
                SilverUserAccessToken userAccessToken = userAccessTokenProvider?.GetUserAccessToken(lookUpConfig.Domain, lookUpDomainBase.Identifier);
                ValidateExactOnlineAuthorization(lookUpConfig, userAccessToken);
                using (ODataWebClientService odws = new ODataWebClientService(userAccessToken, webClientExceptionHandler))
                {
                    // The service's errors are copied into Errors. Any error, even alongside a
                    // response, discards the result.
                    List<Dictionary<string, object>> jsonResponse = odws.ReadJson(requestBuilder.Request());
                    Errors.AddRange(odws.Errors);

                    if (jsonResponse == null || Errors.Count > 0)
                    {
                        return null;
                    }

                    // Aggregate results get typed columns in configured order. Plain results use
                    // the generic JSON-to-DataSet conversion.
                    if (lookUpConfig.LookupType == LookupType.Aggregate)
                    {
                        return CreateODataAggregateDataSet(
                            jsonResponse,
                            lookUpDomainBase);
                    }

                    return DataAdapter.JsonDictionaryToDataSet(jsonResponse);
                }
            }
            catch (OutgoingAuthorizationProblemException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Errors.Add(new Error(ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Count counterpart of RetrieveOData with the same filters. It returns the service's count
        /// even when the service reported errors, but those errors are copied into Errors. Setup
        /// failures and exceptions return 0.
        /// </summary>
        int RetrieveODataCount(LookUpConfiguration lookUpConfig, SilverLookUpFilters filters)
        {
            Errors.Clear();
            if (filters == null) filters = new SilverLookUpFilters();

            try
            {
                SilverODataRequestBuilder requestBuilder;
                bool doRetrieve;

                // Count requests carry only filters: no select, paging or ordering, because both
                // flags are set.
                requestBuilder = BuildODataLookupRequest(lookUpConfig, filters, dataKeyOnly: true, countOnly: true, out doRetrieve);

                if (!doRetrieve)
                {
                    Errors.Add(new Error("Lookup filters are incomplete."));
                    return 0;
                }

                LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;

                SilverUserAccessToken userAccessToken = userAccessTokenProvider?.GetUserAccessToken(lookUpConfig.Domain, lookUpDomainBase.Identifier);
                ValidateExactOnlineAuthorization(lookUpConfig, userAccessToken);
                // The count is read as plain text.
                using (ODataWebClientService odws = new ODataWebClientService(userAccessToken, webClientExceptionHandler) { ContentType = "text/plain" })
                {
                    int result = odws.ReadCount(requestBuilder.Request());
                    Errors.AddRange(odws.Errors);
                    return result;
                }
            }
            catch (OutgoingAuthorizationProblemException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Errors.Add(new Error(ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Validates the configuration, then builds one request. The steps run in order: select or
        /// apply expression, paging, configured where filters, remaining runtime filters, then
        /// ordering. doRetrieve is cleared when a configured filter lacks its value. Configuration
        /// problems throw instead.
        /// </summary>
        private SilverODataRequestBuilder BuildODataLookupRequest(
            LookUpConfiguration lookUpConfig,
            SilverLookUpFilters filters,
            bool dataKeyOnly,
            bool countOnly,
            out bool doRetrieve)
        {
            doRetrieve = true;

            if (lookUpConfig == null)
            {
                throw new ArgumentNullException(nameof(lookUpConfig));
            }

            if (lookUpConfig.Errors.Count > 0)
            {
                throw new InvalidOperationException(lookUpConfig.Errors.ToHtmlString());
            }

            // Aggregate lookups against ExactOnline are rejected before any request is built.
            if (lookUpConfig.Domain == "ExactOnline" &&
                lookUpConfig.LookupType == LookupType.Aggregate)
            {
                throw new NotSupportedException(
                    "ExactOnline aggregate lookup execution is not supported.");
            }

            LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;
            if (lookUpDomainBase == null)
            {
                throw new InvalidOperationException("OData lookup configuration is missing.");
            }

            // May throw for an ExactOnline data source missing from the catalogue or lacking GET.
            string serviceRoot = GetODataServiceRoot(lookUpConfig);

            if (string.IsNullOrWhiteSpace(serviceRoot))
            {
                throw new InvalidOperationException(
                    lookUpConfig.Domain + " domain '" + lookUpDomainBase.Identifier +
                    "' has no configured service root for lookup '" + lookUpConfig.Name + "'.");
            }

            if (string.IsNullOrWhiteSpace(lookUpDomainBase.DataSourceName))
            {
                throw new InvalidOperationException(
                    "OData lookup '" + lookUpConfig.Name + "' has no data source.");
            }

            SilverODataRequestBuilder requestBuilder =
                new SilverODataRequestBuilder(serviceRoot, lookUpDomainBase.DataSourceName)
                {
                    Count = countOnly
                };

            if (!countOnly)
            {
                // Without a positive MaxRows the request asks for at most 100 rows. Skip is passed
                // through as given.
                requestBuilder.TopRows = filters.MaxRows > 0 ? filters.MaxRows : 100;
                requestBuilder.SkipRows = filters.Skip;

                if (lookUpConfig.LookupType == LookupType.Aggregate)
                {
                    // Aggregate requests use an apply expression instead of a select list.
                    requestBuilder.ApplyExpression =
                        BuildODataAggregateExpression(lookUpDomainBase);
                }
                else
                {
                    AppendODataLookupColumns(requestBuilder, lookUpDomainBase, dataKeyOnly);
                }
            }

            // Holds the filter objects that configured where extensions consumed, so the runtime
            // pass does not add them again.
            HashSet<SilverLookUpFilter> handledFilters = new HashSet<SilverLookUpFilter>();

            // Configured filters run first so they can claim runtime filters before
            // AppendODataRuntimeFilters sees them.
            AppendODataConfiguredFilters(
                requestBuilder,
                lookUpDomainBase,
                filters,
                handledFilters,
                ref doRetrieve);

            AppendODataRuntimeFilters(
                requestBuilder,
                lookUpDomainBase,
                filters,
                handledFilters);

            if (!countOnly)
            {
                // Ordering is skipped for key-only and count requests. In aggregate lookups each
                // ordering field is validated first, and an invalid one throws.
                if (!dataKeyOnly)
                {
                    foreach (LookUpQueryExtensionsOrderByAppend orderBy in
                        lookUpDomainBase.QueryExtensions.OrderBy.Appends)
                    {
                        if (lookUpConfig.LookupType == LookupType.Aggregate)
                        {
                            ValidateODataAggregateOrderBy(
                                lookUpDomainBase,
                                orderBy.FieldName);
                        }

                        string orderByDirection =
                            orderBy.Direction == QueryOrderByDirections.Asc
                                ? "ASC"
                                : "DESC";

                        requestBuilder.AppendOrderBy(
                            orderBy.FieldName,
                            orderByDirection);
                    }
                }
            }

            return requestBuilder;
        }

        /// <summary>
        /// Does nothing for other domains. For ExactOnline the token must exist, have ODataType
        /// "ExactOnline" and a non-blank AuthorizationProfileId. Otherwise it throws
        /// OutgoingAuthorizationProblemException with AccessTokenRequired, carrying the token's
        /// solution and profile ids when a token exists.
        /// </summary>
        private static void ValidateExactOnlineAuthorization(
            LookUpConfiguration configuration,
            SilverUserAccessToken token)
        {
            if (configuration.Domain != "ExactOnline")
            {
                return;
            }

            if (token != null &&
                token.ODataType == "ExactOnline" &&
                !string.IsNullOrWhiteSpace(token.AuthorizationProfileId))
            {
                return;
            }

            throw new OutgoingAuthorizationProblemException(
                token?.SolutionId,
                token?.AuthorizationProfileId,
                OutgoingAuthorizationFailure.AccessTokenRequired,
                "ExactOnline lookup '" + configuration.Name +
                "' requires a configured OAuth profile.");
        }

        /// <summary>
        /// Builds the OData apply expression from the aggregate and group-by configuration. For
        /// example, grouping on Country with a Count of '*' as Total and a Sum of Amount as
        /// AmountSum gives "groupby((Country),aggregate($count as Total,Amount with sum as
        /// AmountSum))". Without grouping columns only the aggregate(...) part is returned. Invalid
        /// names or functions throw InvalidOperationException.
        /// </summary>
        private static string BuildODataAggregateExpression(
            LookUpDomainBase lookUpDomainBase)
        {
            LookUpQueryExtensionsAggregate aggregate =
                lookUpDomainBase.QueryExtensions.Aggregate;

            if (aggregate == null ||
                aggregate.Columns == null ||
                aggregate.Columns.Count == 0)
            {
                throw new InvalidOperationException(
                    "Aggregate requires at least one column.");
            }

            if (aggregate.Errors.Count > 0)
            {
                throw new InvalidOperationException(
                    aggregate.Errors.ToHtmlString());
            }

            HashSet<string> outputNames =
                new HashSet<string>(
                    StringComparer.OrdinalIgnoreCase);

            List<string> groupByFields =
                new List<string>();

            LookUpQueryExtensionsGroupBy groupBy =
                lookUpDomainBase.QueryExtensions.GroupBy;

            if (groupBy != null)
            {
                if (groupBy.Errors.Count > 0)
                {
                    throw new InvalidOperationException(
                        groupBy.Errors.ToHtmlString());
                }

                foreach (LookUpQueryExtensionsGroupByColumn groupByColumn in
                    groupBy.Columns)
                {
                    // Grouping columns must be plain property names, so paths such as
                    // "Customer/Name" or names with spaces throw.
                    if (groupByColumn == null ||
                        groupByColumn.Errors.Count > 0 ||
                        !IsODataPropertyName(groupByColumn.FieldName))
                    {
                        throw new InvalidOperationException(
                            "Invalid OData grouping column configuration.");
                    }

                    // A grouping column repeated under any casing appears only once in groupby.
                    if (outputNames.Add(groupByColumn.FieldName))
                    {
                        groupByFields.Add(
                            groupByColumn.FieldName);
                    }
                }
            }

            List<string> aggregateExpressions =
                new List<string>();

            foreach (LookUpQueryExtensionsAggregateColumn aggregateColumn in
                aggregate.Columns)
            {
                // Aliases must be valid property names and must not collide, case-insensitively,
                // with a grouping column or an earlier alias.
                if (aggregateColumn == null ||
                    aggregateColumn.Errors.Count > 0 ||
                    !IsODataPropertyName(
                        aggregateColumn.Alias) ||
                    !outputNames.Add(
                        aggregateColumn.Alias))
                {
                    throw new InvalidOperationException(
                        "Aggregate aliases must be valid, unique OData property names and different from grouping columns.");
                }

                string fieldName =
                    aggregateColumn.FieldName?.Trim();

                if (aggregateColumn.Function ==
                    LookupAggregateFunction.Count)
                {
                    // Count accepts only '*'. A field name, or a missing one, throws.
                    if (fieldName != "*")
                    {
                        throw new InvalidOperationException(
                            "OData Count supports '*' only. Counting non-null values of a field is not supported by OData aggregation.");
                    }

                    aggregateExpressions.Add(
                        "$count as " +
                        aggregateColumn.Alias);
                }
                else
                {
                    // Every other function needs a plain property name as its source field.
                    if (!IsODataPropertyName(fieldName))
                    {
                        throw new InvalidOperationException(
                            "Invalid OData aggregate source column.");
                    }

                    string odataFunction;

                    switch (aggregateColumn.Function)
                    {
                        case LookupAggregateFunction.Sum:
                            odataFunction = "sum";
                            break;
                        case LookupAggregateFunction.Average:
                            odataFunction = "average";
                            break;
                        case LookupAggregateFunction.Min:
                            odataFunction = "min";
                            break;
                        case LookupAggregateFunction.Max:
                            odataFunction = "max";
                            break;
                        default:
                            throw new InvalidOperationException(
                                "Unsupported OData aggregate function.");
                    }

                    // For example, Amount with Sum and alias Total gives "Amount with sum as
                    // Total".
                    aggregateExpressions.Add(
                        $"{fieldName} with {odataFunction} as {aggregateColumn.Alias}");
                }
            }

            string aggregateExpression =
                "aggregate(" +
                string.Join(
                    ",",
                    aggregateExpressions) +
                ")";

            if (groupByFields.Count == 0)
            {
                return aggregateExpression;
            }

            // Grouping columns are comma-joined inside double parentheses before the aggregate
            // part.
            return
                $"groupby(({string.Join(",", groupByFields)}),{aggregateExpression})";
        }

        /// <summary>
        /// Checks an aggregate ordering field case-insensitively against aliases and grouping
        /// columns. A null GroupBy leaves only aliases. Aggregate.Columns must be non-null;
        /// BuildODataAggregateExpression has already checked that before ordering is built.
        /// </summary>
        private static void ValidateODataAggregateOrderBy(
            LookUpDomainBase lookUpDomainBase,
            string fieldName)
        {
            bool aggregateOrderByIsValid =
                lookUpDomainBase.QueryExtensions.Aggregate
                    .Columns.Any(column =>
                        string.Equals(
                            column.Alias,
                            fieldName,
                            StringComparison.OrdinalIgnoreCase));

            bool groupingOrderByIsValid =
                lookUpDomainBase.QueryExtensions.GroupBy?
                    .Columns.Any(column =>
                        string.Equals(
                            column.FieldName,
                            fieldName,
                            StringComparison.OrdinalIgnoreCase)) ==
                true;

            if (!aggregateOrderByIsValid &&
                !groupingOrderByIsValid)
            {
                throw new InvalidOperationException(
                    "Aggregate ordering must reference an aggregate alias or grouping column.");
            }
        }

        /// <summary>
        /// Accepts names that start with a letter or underscore and continue with letters, digits
        /// or underscores, with no surrounding whitespace. "Amount_2" passes; "2Amount", "Order.Id"
        /// and " Amount" fail. char.IsLetter accepts Unicode letters, not only ASCII.
        /// </summary>
        private static bool IsODataPropertyName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) ||
                name != name.Trim())
            {
                return false;
            }

            if (!char.IsLetter(name[0]) &&
                name[0] != '_')
            {
                return false;
            }

            return name.Skip(1).All(
                character =>
                    char.IsLetterOrDigit(character) ||
                    character == '_');
        }

        /// <summary>
        /// Builds a single-table DataSet with grouping columns first, then aggregate aliases, in
        /// configured order. Each column's type is inferred from the response rows. Each JSON row
        /// becomes one DataRow, and properties not configured as columns are ignored.
        /// </summary>
        private static DataSet CreateODataAggregateDataSet(
            List<Dictionary<string, object>> rows,
            LookUpDomainBase lookUpDomainBase)
        {
            DataSet dataSet = new DataSet();
            DataTable table = new DataTable();
            dataSet.Tables.Add(table);

            foreach (LookUpQueryExtensionsGroupByColumn groupByColumn in
                lookUpDomainBase.QueryExtensions.GroupBy?.Columns ??
                new List<LookUpQueryExtensionsGroupByColumn>())
            {
                table.Columns.Add(
                    groupByColumn.FieldName,
                    GetODataAggregateColumnType(
                        rows,
                        groupByColumn.FieldName,
                        typeof(string)));
            }

            foreach (LookUpQueryExtensionsAggregateColumn aggregateColumn in
                lookUpDomainBase.QueryExtensions.Aggregate.Columns)
            {
                // When no row has a value, Count columns fall back to long and the other functions
                // to decimal. Grouping columns fall back to string.
                Type fallbackType =
                    aggregateColumn.Function ==
                        LookupAggregateFunction.Count
                    ? typeof(long)
                    : typeof(decimal);

                table.Columns.Add(
                    aggregateColumn.Alias,
                    GetODataAggregateColumnType(
                        rows,
                        aggregateColumn.Alias,
                        fallbackType));
            }

            foreach (Dictionary<string, object> item in rows)
            {
                DataRow row = table.NewRow();

                foreach (DataColumn column in table.Columns)
                {
                    // Missing or null properties are skipped, so those cells keep the DataRow
                    // default, DBNull.
                    if (!item.TryGetValue(
                        column.ColumnName,
                        out object value) ||
                        value == null)
                    {
                        continue;
                    }

                    // Newtonsoft JValue wrappers are unwrapped to their underlying CLR value
                    // before storing.
                    if (value is JValue jValue)
                    {
                        value = jValue.Value;
                    }

                    // A JValue that wraps null unwraps to null, which is stored as DBNull.Value.
                    row[column] = value ?? DBNull.Value;
                }

                table.Rows.Add(row);
            }

            return dataSet;
        }

        /// <summary>
        /// Returns the runtime type of the first non-null value found in any row. For example, a
        /// long 5 in the second row gives Int64 even when the first row lacks the column. The
        /// fallback type applies only when no row has a value.
        /// </summary>
        private static Type GetODataAggregateColumnType(
            List<Dictionary<string, object>> rows,
            string columnName,
            Type fallbackType)
        {
            foreach (var row in rows)
            {
                if (!row.TryGetValue(
                    columnName,
                    out object value) ||
                    value == null)
                {
                    continue;
                }

                if (value is JValue jValue)
                {
                    value = jValue.Value;
                }

                if (value != null && !(value is DBNull))
                {
                    return value.GetType();
                }
            }

            return fallbackType;
        }

        /// <summary>
        /// Key column always; display code, display data, select extensions and configured order-by
        /// fields only when dataKeyOnly is false.
        /// </summary>
        private void AppendODataLookupColumns(
            SilverODataRequestBuilder requestBuilder,
            LookUpDomainBase lookUpDomainBase,
            bool dataKeyOnly)
        {
            requestBuilder.AppendSelect(
                lookUpDomainBase.DataKeyColumnName);

            if (dataKeyOnly)
            {
                return;
            }

            AppendDisplayCodeColumn(requestBuilder, lookUpDomainBase);
            AppendDisplayDataColumn(requestBuilder, lookUpDomainBase);
            AppendQueryExtensionColumns(requestBuilder, lookUpDomainBase);

            foreach (LookUpQueryExtensionsOrderByAppend orderBy in
                lookUpDomainBase.QueryExtensions.OrderBy.Appends)
            {
                requestBuilder.AppendSelect(orderBy.FieldName);
            }
        }

        /// <summary>
        /// Applies each configured where extension to the request. Runtime filters it consumes are
        /// added to handledFilters. Any extension whose value cannot be resolved clears doRetrieve
        /// instead of being left out.
        /// </summary>
        private void AppendODataConfiguredFilters(
            SilverODataRequestBuilder requestBuilder,
            LookUpDomainBase lookUpDomainBase,
            SilverLookUpFilters filters,
            HashSet<SilverLookUpFilter> handledFilters,
            ref bool doRetrieve)
        {
            foreach (LookUpQueryExtensionsWhereAppend whereAppend in
                lookUpDomainBase.QueryExtensions.Where.Appends)
            {
                if (IsUnaryOperator(whereAppend.Operator))
                {
                    // Unary operators carry no value and never consult runtime filters.
                    requestBuilder.AppendFilter(
                        whereAppend.FieldName,
                        whereAppend.DataType,
                        null,
                        whereAppend.Operator);
                    continue;
                }

                // Matches by the full value-function text first, then by field name. A master
                // property filter named "BusinessEntityProperty:CustomerId" is found this way.
                SilverLookUpFilter filter =
                    FindConfiguredFilter(
                        filters,
                        whereAppend);

                // A matching runtime filter's value overrides the configured InValues and is
                // marked handled.
                if (IsInOperator(whereAppend.Operator))
                {
                    string values =
                        filter?.PropertyValue ??
                        whereAppend.InValues;

                    if (filter != null)
                    {
                        handledFilters.Add(filter);
                    }

                    // An empty or all-blank value list clears doRetrieve instead of sending an
                    // empty filter.
                    if (!AppendODataMultiValueFilter(
                            requestBuilder,
                            whereAppend.FieldName,
                            whereAppend.DataType,
                            values,
                            whereAppend.Operator))
                    {
                        doRetrieve = false;
                    }

                    continue;
                }

                object value = null;

                // A session property takes precedence over any runtime filter. Its mapping name is
                // matched case-insensitively here, unlike the OLE DB builders.
                if (
                    whereAppend.FieldValueFunction.StartsWith(
                        "SilverSession.",
                        StringComparison.CurrentCultureIgnoreCase))
                {
                    string securityPropertyName =
                        whereAppend.FieldValueFunction
                            .Substring(
                                "SilverSession.".Length);

                    BusinessEntityProperty securityProperty =
                        securityProperties.Find(property =>
                            string.Equals(
                                property.Mapping.PropertyName,
                                securityPropertyName,
                                StringComparison.CurrentCultureIgnoreCase));

                    value = securityProperty?.Value;
                }
                else if (filter != null)
                {
                    // Marked handled so AppendODataRuntimeFilters does not add the same condition
                    // again.
                    value = filter.PropertyValue;
                    handledFilters.Add(filter);
                }
                else if (string.IsNullOrWhiteSpace(
                    whereAppend.FieldValueFunction))
                {
                    // The constant FieldValue is used only when no value function is configured. A
                    // function that is not SilverSession and has no matching filter leaves value
                    // null.
                    value = whereAppend.FieldValue;
                }

                // A missing or blank value clears doRetrieve for the whole request. The OLE DB
                // builder instead drops a BusinessEntityProperty condition whose filter is
                // missing.
                if (value == null ||
                    string.IsNullOrWhiteSpace(value.ToString()))
                {
                    doRetrieve = false;
                    continue;
                }

                requestBuilder.AppendFilter(
                    whereAppend.FieldName,
                    whereAppend.DataType,
                    value,
                    whereAppend.Operator);
            }
        }

        /// <summary>
        /// Adds runtime filters not already consumed by configured extensions. Each one is typed by
        /// the column it targets. Filters whose field the lookup configuration does not know are
        /// skipped.
        /// </summary>
        private void AppendODataRuntimeFilters(
            SilverODataRequestBuilder requestBuilder,
            LookUpDomainBase lookUpDomainBase,
            SilverLookUpFilters filters,
            HashSet<SilverLookUpFilter> handledFilters)
        {
            foreach (SilverLookUpFilter filter in filters)
            {
                if (handledFilters.Contains(filter))
                {
                    continue;
                }

                // Filters flagged as business-entity or security properties are skipped here;
                // their values only enter through configured where extensions.
                if (filter.IsBusinessEntityProperty ||
                    filter.IsSecurityProperty)
                {
                    continue;
                }

                string fieldName = filter.PropertyName;

                // "SelectedID" in any casing is an alias for the data key column.
                if (string.Equals(
                    fieldName,
                    "SelectedID",
                    StringComparison.OrdinalIgnoreCase))
                {
                    fieldName =
                        lookUpDomainBase.DataKeyColumnName;
                }

                string dataType =
                    GetODataLookupFieldDataType(
                        lookUpDomainBase,
                        fieldName);

                // A field with no resolvable type is skipped, so runtime filters can only address
                // columns the lookup configuration names.
                if (dataType == null)
                {
                    continue;
                }

                requestBuilder.AppendFilter(
                    fieldName,
                    dataType,
                    filter.PropertyValue,
                    filter.Operator);
            }
        }

        /// <summary>
        /// Finds the runtime filter for a configured where extension. A filter named after the
        /// value function is preferred over one named after the field. Both comparisons use
        /// current-culture, case-insensitive rules.
        /// </summary>
        private static SilverLookUpFilter FindConfiguredFilter(
            SilverLookUpFilters filters,
            LookUpQueryExtensionsWhereAppend whereAppend)
        {
            if (!string.IsNullOrWhiteSpace(
                whereAppend.FieldValueFunction))
            {
                SilverLookUpFilter functionMatch =
                    filters.Find(filter =>
                        string.Equals(
                            filter.PropertyName,
                            whereAppend.FieldValueFunction,
                            StringComparison.CurrentCultureIgnoreCase));

                if (functionMatch != null)
                {
                    return functionMatch;
                }
            }

            return filters.Find(filter =>
                string.Equals(
                    filter.PropertyName,
                    whereAppend.FieldName,
                    StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Expands a comma-separated value list into one grouped filter. Returns false, without
        /// touching the request, when the list has no non-blank values.
        /// </summary>
        private bool AppendODataMultiValueFilter(
            SilverODataRequestBuilder requestBuilder,
            string fieldName,
            string dataType,
            string configuredValues,
            string configuredOperator)
        {
            if (string.IsNullOrWhiteSpace(configuredValues))
            {
                return false;
            }

            // Values are trimmed and blanks dropped, so "a, b,,c" yields a, b and c.
            string[] values = configuredValues
                .Split(',')
                .Select(value => value.Trim())
                .Where(value => value.Length > 0)
                .ToArray();

            if (values.Length == 0)
            {
                return false;
            }

            bool notIn =
                string.Equals(
                    configuredOperator,
                    "NotIn",
                    StringComparison.OrdinalIgnoreCase);

            // In becomes an OR of EQ conditions and NotIn an AND of NE conditions. For example,
            // NotIn "1, 2" on Status gives Status NE 1 AND Status NE 2.
            OData.BuilderBase valueFilter =
                notIn
                    ? new OData.AndBuilder()
                    : new OData.OrBuilder();

            string filterOperator =
                notIn ? "NE" : "EQ";

            foreach (string value in values)
            {
                valueFilter.AppendFilter(
                    fieldName,
                    dataType,
                    value,
                    filterOperator);
            }

            requestBuilder.AppendFilter(valueFilter);
            return true;
        }

        /// <summary>
        /// Resolves a runtime filter's data type in this order: key type, display code type,
        /// "string" for any display data column, the type of a where extension on that field, then
        /// "string" for select or order-by fields. Otherwise it returns null. Comparisons are
        /// case-insensitive.
        /// </summary>
        private string GetODataLookupFieldDataType(
            LookUpDomainBase lookUpDomainBase,
            string fieldName)
        {
            if (string.Equals(
                fieldName,
                lookUpDomainBase.DataKeyColumnName,
                StringComparison.CurrentCultureIgnoreCase))
            {
                return lookUpDomainBase.DataKeyDataType;
            }

            if (string.Equals(
                fieldName,
                lookUpDomainBase.DisplayCodeColumnName,
                StringComparison.CurrentCultureIgnoreCase))
            {
                return lookUpDomainBase.DisplayCodeDataType;
            }

            string[] displayDataColumns =
                (lookUpDomainBase.DisplayDataColumnName ?? string.Empty)
                    .Split(';');

            // Each entry of a ';' display list counts, so a filter on either "Name" or "City" from
            // "Name;City" is typed as string.
            if (displayDataColumns.Any(column =>
                string.Equals(
                    column,
                    fieldName,
                    StringComparison.CurrentCultureIgnoreCase)))
            {
                return "string";
            }

            LookUpQueryExtensionsWhereAppend whereAppend =
                lookUpDomainBase.QueryExtensions.Where.Appends.Find(
                    whereAppend =>
                        string.Equals(
                            whereAppend.FieldName,
                            fieldName,
                            StringComparison.CurrentCultureIgnoreCase));

            if (whereAppend != null)
            {
                return whereAppend.DataType;
            }

            bool fieldIsInProjection =
                lookUpDomainBase.QueryExtensions.Select.Appends.Any(
                    selectAppend =>
                        string.Equals(
                            selectAppend.FieldName,
                            fieldName,
                            StringComparison.CurrentCultureIgnoreCase));

            bool fieldIsOrdered =
                lookUpDomainBase.QueryExtensions.OrderBy.Appends.Any(
                    orderBy =>
                        string.Equals(
                            orderBy.FieldName,
                            fieldName,
                            StringComparison.CurrentCultureIgnoreCase));

            // Fields that are only projected or ordered default to string comparison.
            return fieldIsInProjection || fieldIsOrdered ? "string" : null;
        }

        /// <summary>
        /// Turns a "Name:Value;Name2:Value2" string into runtime filters for where extensions whose
        /// value function starts with "BusinessEntityProperty:". Each filter is named with the full
        /// function text and carries the extension's operator. Names match case-insensitively, and
        /// values keep their original case.
        /// </summary>
        private void AddMasterPropertyFilters(
            LookUpDomainBase lookUpDomainBase,
            string masterProperties,
            SilverLookUpFilters filters)
        {
            if (string.IsNullOrWhiteSpace(masterProperties))
            {
                return;
            }

            string[] masterPropertyValues =
                masterProperties.Split(';');

            foreach (LookUpQueryExtensionsWhereAppend whereAppend in
                lookUpDomainBase.QueryExtensions.Where.Appends)
            {
                if (!whereAppend.FieldValueFunction.StartsWith(
                    "BusinessEntityProperty:",
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                string masterPropertyName =
                    whereAppend.FieldValueFunction
                        .Substring(
                            "BusinessEntityProperty:".Length);

                foreach (string masterPropertyValue in
                    masterPropertyValues)
                {
                    // Only the first ':' separates name from value, so "Code:A:B" gives name Code
                    // and value "A:B".
                    int separatorIndex =
                        masterPropertyValue.IndexOf(':');

                    // Entries without ':' or with an empty name are ignored.
                    if (separatorIndex <= 0)
                    {
                        continue;
                    }

                    string propertyName =
                        masterPropertyValue
                            .Substring(0, separatorIndex);

                    if (!string.Equals(
                        propertyName,
                        masterPropertyName,
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    // For example, "CustomerId:42;Region:EU" with the function
                    // "BusinessEntityProperty:Region" adds a filter named
                    // "BusinessEntityProperty:Region" with value "EU".
                    filters.Add(
                        new SilverLookUpFilter(
                            whereAppend.FieldValueFunction,
                            masterPropertyValue
                                .Substring(
                                    separatorIndex + 1),
                            whereAppend.Operator));
                    // Only the first matching entry is used for each extension.
                    break;
                }
            }
        }
        #endregion
    }
}
