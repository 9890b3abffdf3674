/*
 * Reads and writes the rows behind a business entity's base entities through OLE DB. Each call
 * builds its SQL insert, select, count, update or delete statement from the base entity's property
 * mappings, runs it on a connection opened for that call, and binds results back onto the entity's
 * own property objects. Create, Update and Delete set the shared success flag, and most failures
 * go into the shared errors collection rather than propagating. Retrieve can reuse a DataSet
 * cached under its SQL text, and it can resolve lookup values. A composed primary key is held as
 * one '|'-joined value whose parts follow the ';'-separated composition names; SetKeyProperties,
 * GetKeyColumns and GetKeyProperties split it, and ComposePrimaryKeyValue rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Marked serializable, but the mapper field is excluded, so a deserialized instance has a null
    /// mapper.
    /// </summary>
    [Serializable]
    public class SilverOleDBBusinessObject : ISilverBusinessObject
    {
        /// <summary>
        /// Also assigned by the Configuration setter, which copies the configuration's name here.
        /// </summary>
        private string name;
        /// <summary>
        /// Shared by Create, Update and Delete: each call resets it to false and sets it again, so
        /// it only reflects the most recent of those calls.
        /// </summary>
        protected bool success;
        /// <summary>
        /// Collects errors and warnings from every call on this instance. Nothing in this class
        /// clears it, so entries build up across calls.
        /// </summary>
        protected Errors errors = new Errors();
        /// <summary>
        /// Set through the Configuration property, never directly, so the name stays in step with
        /// it.
        /// </summary>
        protected BusinessObjectConfiguration configuration;
        private BusinessEntityProperties securityProperties;
        [NonSerialized] private DataBinder mapper;
        /// <summary>
        /// Optional. When null, Retrieve always queries the database and stores nothing.
        /// </summary>
        protected SilverDataObjectCacheController dataObjectCacheController = null;
        /// <summary>
        /// Passed on to the lookup data objects that Retrieve creates, together with
        /// securityProperties.
        /// </summary>
        protected IUserAccessTokenProvider userAccessTokenProvider = null;

        /// <summary>
        /// Leaves mapper and configuration null, and Name null until Configuration is assigned.
        /// </summary>
        public SilverOleDBBusinessObject() { }
        public SilverOleDBBusinessObject(BusinessObjectConfiguration config)
        {
            mapper = new DataBinder();
            // Goes through the property setter, which reads config.Name, so config must not be
            // null here.
            Configuration = config;
        }

        /// <summary>
        /// Same as the single-argument constructor, but it also takes the cache controller that
        /// Retrieve uses for selects.
        /// </summary>
        public SilverOleDBBusinessObject(BusinessObjectConfiguration config, SilverDataObjectCacheController dataObjectCacheController)
        {
            mapper = new DataBinder();
            Configuration = config;
            this.dataObjectCacheController = dataObjectCacheController;
        }

        /// <summary>
        /// Also stores the token provider that is forwarded to lookups during Retrieve.
        /// </summary>
        public SilverOleDBBusinessObject(BusinessObjectConfiguration config, SilverDataObjectCacheController dataObjectCacheController, IUserAccessTokenProvider userAccessTokenProvider)
        {
            mapper = new DataBinder();
            Configuration = config;
            this.dataObjectCacheController = dataObjectCacheController;
            this.userAccessTokenProvider = userAccessTokenProvider;
        }

        #region ISilverBusinessObject Members

        /// <summary>
        /// Inserts one row for baseEntity. It may generate a Guid key, builds an optional encryptor
        /// from the key value, turns each writable mapped property into a column, and executes the
        /// insert with binary parameters. For a composed key, it then rebuilds the key value. The
        /// result is false when baseEntity is null, when the insert throws, or when errors holds
        /// any entry, including one left by an earlier call.
        /// </summary>
        public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            success = false;

            if (baseEntity != null)
            {
                try
                {
                    List<BusinessEntityProperty> entityProperties =
                        businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityName == baseEntity.Configuration.Name);

                    foreach (BusinessEntityProperty bep in entityProperties)
                    {
                        if (bep.Mapping.Source != null)
                        {
                            if (bep.Mapping.Source.OnAddNew)
                            {
                                if (bep.Mapping.Source.Identifier.StartsWith("Basement:"))
                                {
                                }

                                if (bep.Mapping.Source.Identifier.StartsWith("BaseEntity:"))
                                {
                                }

                                if (bep.Mapping.Source.Identifier.StartsWith("SilverSession."))
                                {
                                }

                                if (bep.Mapping.Source.Identifier.StartsWith("Constant:"))
                                {
                                }
                            }
                        }
                    }

                    // List.Find returns the first property flagged as primary key.
                    BaseEntityProperty primaryKeyProperty = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey);
                    // A new Guid is produced only for a key that is not composed, whose value is
                    // blank, and whose data type is "guid" in any letter case. For a main base
                    // entity, the business entity's key property receives the same value, so both
                    // objects carry one identity.
                    if (primaryKeyProperty.Mapping.PrimaryKeyComposition.Length == 0 && primaryKeyProperty.ValueToString.Length == 0 && primaryKeyProperty.Mapping.DataType.ToLower() == "guid")
                    {
                        primaryKeyProperty.Value = Guid.NewGuid();
                        if (baseEntity.BehaviourIsMain)
                            businessEntity.KeyProperty.Value = primaryKeyProperty.Value;
                    }

                    Silver.Security.Encryptor encryptor = null;
                    // The encryptor key is derived from the primary key string. It is built after
                    // the Guid step, so a newly generated key can still seed it. With a blank key,
                    // no encryptor exists, and CreateColumn stores encryption-marked strings as
                    // plain text.
                    if (baseEntity.Properties.Exists(p => p.Mapping.InputControl.UseEncryption) && primaryKeyProperty.ValueToString.Length > 0)
                    {
                        encryptor = new Silver.Security.Encryptor(GenerateKey(primaryKeyProperty.ValueToString));
                    }

                    // The OLE DB provider type chosen here drives how the builder quotes table and
                    // column names.
                    var insertBuilder = new SQLInsertBuilder(baseEntity.Configuration.BaseEntity.Domains.OleDB.Type);
                    insertBuilder.TableName = SQLTableName(baseEntity, insertBuilder.SQLNameQualifier);

                    foreach (BaseEntityProperty bep in baseEntity.Properties)
                    {
                        // Read-only properties are left out, except for the primary key, which is
                        // always inserted when it has a column name.
                        if (bep.Mapping.InputControl.ReadOnly == false || bep.Mapping.PrimaryKey)
                        {
                            // Properties with no mapped column name are not persisted.
                            if (bep.Mapping.Domains.OleDB.DataColumnName.Length > 0)
                            {
                                insertBuilder.Columns.Add(CreateColumn(bep, insertBuilder.SQLNameQualifier, encryptor));
                            }
                        }
                    }

                    string statement = insertBuilder.Statement();
                    // An empty statement means there was nothing to insert. No connection is
                    // opened, but success still becomes true.
                    if (statement.Length > 0)
                    {
                        var conn = new OleDbConnection(baseEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);
                        var command = new OleDbCommand(statement);

                        // Only columns that the builder marked as parameters become command
                        // parameters, and they are added in column order.
                        foreach (SQLColumn column in insertBuilder.Columns.FindAll(p => p.ValueType == SQLValueType.Parameter))
                        {
                            var p = new OleDbParameter();
                            // Every parameter is typed LongVarBinary, whatever the column's
                            // declared data type.
                            p.OleDbType = OleDbType.LongVarBinary;
                            // Names run @P1, @P2 and so on. With two parameters already added, the
                            // next one is named "@P3". OLE DB binds by position, so this order
                            // must match the placeholders in the statement.
                            p.ParameterName = "@P" + (command.Parameters.Count + 1).ToString();
                            p.Value = column.Value;
                            command.Parameters.Add(p);
                        }

                        command.Connection = conn;
                        conn.Open();
                        command.ExecuteNonQuery();
                        command.Connection.Close();

                        // For a composed key, the stored key value is rebuilt from its parts after
                        // the insert. For example, composition "OrderId;LineNo" with values 17 and
                        // 3 gives "17|3".
                        if (primaryKeyProperty.Mapping.PrimaryKeyComposition.Length > 0)
                        {
                            ComposePrimaryKeyValue(baseEntity, primaryKeyProperty);
                        }
                    }
                    success = true;
                }
                catch (Exception exc)
                {
                    // The message names the base entity so that several failing entities can be
                    // told apart in one errors list.
                    errors.Add(new Error("BaseEntity[" + baseEntity.Configuration.Name + "].Create: " + exc.Message));
                }
            }

            // Success is also tied to the shared errors collection, not only to this insert.
            if (errors.Count > 0) success = false;
            return success;
        }

        /// <summary>
        /// Loads a single row into searchEntity and returns that same instance. Every non-blank
        /// mapped property becomes a where criterion. The SQL text serves as the cache key, and the
        /// one matching row is bound onto the properties. When the key and every property are
        /// blank, no query runs; mapped property names are reset and lookups are resolved instead.
        /// Not-found and ambiguous results are reported through errors and the AutoCreate flag, not
        /// through exceptions.
        /// </summary>
        public IBaseEntity Retrieve(IBaseEntity searchEntity, IBusinessEntity businessEntity, BaseEntityProperties parameters, bool includeLookUpValues)
        {
            // Only properties promoted by the business entity take part, whether as criteria,
            // select columns or binding targets.
            var baseEntityProperties = GetBaseEntityProperties(searchEntity, businessEntity);

            var conn = new OleDbConnection(searchEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);
            BaseEntityProperty primaryKeyProperty = baseEntityProperties.Find(p => p.Mapping.PrimaryKey);

            bool performSearch = false;
            // The flag turns true only when the key and every promoted property are blank. In that
            // case, the query branch below is skipped.
            if (primaryKeyProperty.ValueToString.Trim().Length == 0)
            {
                performSearch = true;
                foreach (BaseEntityProperty property in baseEntityProperties)
                {
                    if (property.ValueToString.Trim().Length > 0)
                    {
                        performSearch = false;
                        break;
                    }
                }
            }

            if (performSearch == false)
            {
                var queryBuilder = new SilverQueryBuilder(searchEntity.Configuration.BaseEntity.Domains.OleDB.Type);
                // The Single function-table query type is set before any select or parameter is
                // appended.
                queryBuilder.FunctionTableQueryType = FunctionTableQueryTypes.Single;

                // Splits a composed key value into its component properties before criteria are
                // gathered, so the parts, not the joined value, are matched. A part-count mismatch
                // adds an error.
                SetKeyProperties(searchEntity, primaryKeyProperty);
                // Criteria come only from properties that have both a non-blank value and a mapped
                // column.
                SQLColumns columns = GetSearchColumns(queryBuilder, baseEntityProperties);

                foreach (BaseEntityProperty property in baseEntityProperties)
                {
                    if (property.Mapping.Domains.OleDB.DataColumnName.Length > 0)
                    {
                        // Every mapped column is selected, including those used as criteria.
                        queryBuilder.AppendSelect(queryBuilder.SQLNameQualifier.QualifyTableName(property.Mapping.Domains.OleDB.DataColumnName));
                    }
                }

                if (parameters != null)
                {
                    // Function-table parameters are appended with the primary key first, followed
                    // by the caller's parameters in their own order.
                    queryBuilder.AppendFunctionTableParameter(primaryKeyProperty);
                    foreach (BaseEntityProperty parameter in parameters)
                    {
                        queryBuilder.AppendFunctionTableParameter(parameter);
                    }
                }

                queryBuilder.AppendFrom(queryBuilder.SQLNameQualifier.QualifyTableName(searchEntity.Configuration.BaseEntity.Domains.OleDB.Schema, searchEntity.Configuration.BaseEntity.Domains.OleDB.DataTableName));
                foreach (SQLColumn column in columns)
                {
                    queryBuilder.AppendWhere(column);
                }

                DataSet data = null;
                // The exact SQL text is the cache key, so identical criteria against the same
                // domain reuse one DataSet.
                var sql = queryBuilder.SQL;

                SilverDataObjectCache cache = null;
                SilverDataObjectCacheItem cacheItem = null;
                if (dataObjectCacheController != null)
                {
                    // Caches are kept per domain identifier. Without a controller, or without a
                    // cache for that domain, every call goes to the database.
                    cache = dataObjectCacheController.GetCache(searchEntity.Configuration.BaseEntity.DomainIdentifier);
                    if (cache != null)
                    {
                        cacheItem = cache.Get(sql);
                    }
                }

                if (cacheItem != null)
                {
                    // A cache hit skips the database entirely, and the cached DataSet instance is
                    // bound as it is.
                    data = (DataSet)cacheItem.Data;
                }
                else
                {
                    try
                    {
                        var command = new OleDbCommand(sql, conn);
                        conn.Open();
                        data = new DataSet();
                        var adapter = new OleDbDataAdapter(command);
                        adapter.Fill(data);
                        conn.Close();
                    }
                    catch (Exception e)
                    {
                        // The failing SQL is included in the message. Setting data to null
                        // afterwards means nothing is bound or cached.
                        errors.Add(new Error("SilverOleDBBusinessObject.Retrieve: " + "[" + searchEntity.Configuration.Name + "] " + e.Message + " - " + sql));
                        data = null;
                    }
                }

                // Runs on both paths, so any DataSet that was obtained, whether cached or freshly
                // filled, is stored under its SQL text.
                if (cache != null && data != null)
                {
                    cache.Add(new SilverDataObjectCacheItem(sql, data));
                }

                // Binding happens only when exactly one row comes back. Tables[0] is the first
                // result table filled by the adapter.
                if (data != null && data.Tables[0].Rows.Count == 1)
                {
                    var binder = new DataBinder();
                    // Copies the row's columns onto the promoted properties, using the entity's
                    // system properties and domain name.
                    binder.DataRowToBaseEntity(
                        data.Tables[0].Rows[0],
                        baseEntityProperties,
                        searchEntity.SystemProperties,
                        searchEntity.Domain);

                    // For each property, the input-control lookup runs first and the label-control
                    // lookup second. When both are configured, the label lookup's value replaces
                    // LookUpValue.
                    if (includeLookUpValues)
                    {
                        // The lookup object runs with the same security properties, cache and
                        // token provider as this instance.
                        var lookUpDataObject = new SilverLookUpDataObject(securityProperties, dataObjectCacheController, userAccessTokenProvider, null);
                        try
                        {
                            foreach (BaseEntityProperty bep in baseEntityProperties)
                            {
                                BaseEntityPropertyMappingInput inputControl = bep.Mapping.InputControl;
                                if (inputControl != null)
                                {
                                    if (inputControl.LookUp != null)
                                    {
                                        bep.InputLookUp.FieldValue = bep.ValueToString;
                                        bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.InputLookUp);
                                    }
                                    bep.LookUpCodeValue = bep.InputLookUp.CodeValueToString;
                                }
                                BaseEntityPropertyMappingLabel labelControl = bep.Mapping.LabelControl;
                                if (labelControl != null)
                                {
                                    if (labelControl.LookUp != null)
                                    {
                                        bep.LabelLookUp.FieldValue = bep.ValueToString;
                                        bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.LabelLookUp);
                                    }
                                    bep.LookUpCodeValue = bep.LabelLookUp.CodeValueToString;
                                }
                            }
                        }
                        catch (Exception e) { var x = e.Message; }

                        // Lookup errors on this path are downgraded to warnings. On the
                        // no-criteria path further down, they are added unchanged.
                        foreach (Error error in lookUpDataObject.Errors)
                            errors.Add(new Warning(error.Message));
                    }
                    // A record was found, so AutoCreate is cleared.
                    searchEntity.AutoCreate = false;
                }
                else if (data != null)
                {
                    if (data.Tables[0].Rows.Count == 0)
                    {
                        // A missing row counts as an error only when the entity is not marked for
                        // automatic creation. Otherwise the caller is left to create it.
                        if (!searchEntity.AutoCreate)
                        {
                            errors.Add(new Error("Record not found [" + searchEntity.Configuration.Name + " pk:" + baseEntityProperties.Find(p => p.Mapping.PrimaryKey).ValueToString + "]"));
                        }
                    }
                    else
                    {
                        // More than one match is always an error, and AutoCreate is switched off
                        // so the ambiguous criteria do not lead to a create.
                        errors.Add(new Error("Record could not be uniquely identified [" + searchEntity.Configuration.Name + " pk:" + baseEntityProperties.Find(p => p.Mapping.PrimaryKey).ValueToString + "]"));
                        searchEntity.AutoCreate = false;
                    }
                }
            }
            else
            {
                // With no criteria, nothing is read. For the OleDB domain, each mapped property's
                // Name is reset to its mapping name.
                if (searchEntity.Domain == "OleDB")
                {
                    foreach (BaseEntityPropertyMapping propertyMapping in searchEntity.Configuration.BaseEntity.PropertyMappings)
                    {
                        if (propertyMapping.Domains.OleDB.DataColumnName.Length > 0)
                        {
                            BaseEntityProperty property = searchEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == propertyMapping.BaseEntityPropertyName);
                            property.Name = propertyMapping.BaseEntityPropertyName;
                        }
                    }
                }

                // Look up values
                if (includeLookUpValues)
                {
                    // Lookups still run here, against the blank property values. LookUpCodeValue
                    // is set only when a lookup is configured, unlike the single-row path above.
                    var lookUpDataObject = new SilverLookUpDataObject(securityProperties, dataObjectCacheController, userAccessTokenProvider, null);
                    foreach (BaseEntityProperty bep in baseEntityProperties)
                    {
                        BaseEntityPropertyMappingInput inputControl = bep.Mapping.InputControl;
                        if (inputControl != null)
                        {
                            if (inputControl.LookUp != null)
                            {
                                bep.InputLookUp.FieldValue = bep.ValueToString;
                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.InputLookUp);
                                bep.LookUpCodeValue = bep.InputLookUp.CodeValueToString;
                            }
                        }
                        BaseEntityPropertyMappingLabel labelControl = bep.Mapping.LabelControl;
                        if (labelControl != null)
                        {
                            if (labelControl.LookUp != null)
                            {
                                bep.LabelLookUp.FieldValue = bep.ValueToString;
                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.LabelLookUp);
                                bep.LookUpCodeValue = bep.LabelLookUp.CodeValueToString;
                            }
                        }
                    }

                    foreach (Error error in lookUpDataObject.Errors)
                        errors.Add(error);
                }
            }

            return searchEntity;
        }

        /// <summary>
        /// Retrieves the base entity flagged as main, with lookup values, passing no business
        /// entity and no function-table parameters.
        /// </summary>
        public IBaseEntity Retrieve(IBusinessEntity masterEntity)
        {
            return this.Retrieve(masterEntity.BaseEntities.Find(p => p.BehaviourIsMain), null, null, true);
        }

        /// <summary>
        /// Counts rows matching every non-blank mapped property of searchEntity, with a composed
        /// key expanded into its parts first. The first cell of the first result row is read as the
        /// count; no rows or a null cell yields 0. Exceptions from opening or filling are not
        /// caught here.
        /// </summary>
        public int Count(IBaseEntity searchEntity)
        {
            var conn = new OleDbConnection(searchEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);

            // The extra true argument is passed to the builder, and the result's first cell is
            // then treated as the count.
            var queryBuilder = new SilverQueryBuilder(searchEntity.Configuration.BaseEntity.Domains.OleDB.Type, true);
            queryBuilder.FunctionTableQueryType = FunctionTableQueryTypes.Single;

            queryBuilder.AppendFrom(
                SQLTableName(
                    searchEntity,
                    queryBuilder.SQLNameQualifier));

            BaseEntityProperty primaryKeyProperty = searchEntity.Properties.Find(p => p.Mapping.PrimaryKey);
            // Expanding the composed key into its parts lets the component columns act as
            // criteria.
            SetKeyProperties(searchEntity, primaryKeyProperty);

            SQLColumns columns = GetSearchColumns(queryBuilder, searchEntity.Properties);

            foreach (SQLColumn column in columns)
            {
                queryBuilder.AppendWhere(column);
            }

            var command = new OleDbCommand(queryBuilder.SQL, conn);
            conn.Open();
            var data = new DataSet();
            var adapter = new OleDbDataAdapter(command);
            adapter.Fill(data);
            conn.Close();

            if (0 < data.Tables[0].Rows.Count)
            {
                object countObj = data.Tables[0].Rows[0][0];
                if (countObj != DBNull.Value && countObj != null)
                {
                    // The unboxing cast needs the cell to hold exactly an int. A provider that
                    // returns another numeric type would make this cast throw.
                    return (int)countObj;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes one base entity's row. It first applies OnUpdate source values (basement calls,
        /// security properties, constants), then synchronizes foreign-key segments into the key
        /// columns. Every writable, mapped, non-key promoted property goes into SET, and the key
        /// columns form the WHERE. errormessage records the current stage, so the catch reports
        /// where the failure happened. Unlike Create, errors already in the collection do not
        /// change the result.
        /// </summary>
        public bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool allowSignatureAlteration)
        {
            success = false;

            string errormessage = "";
            if (baseEntity != null)
            {
                try
                {
                    BaseEntityProperty primaryKeyProperty = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey);
                    // For a composed key, the key properties are its component properties;
                    // otherwise, the primary key alone. They form the WHERE clause and are kept
                    // out of the SET list.
                    List<BaseEntityProperty> keyProperties = GetKeyProperties(baseEntity, primaryKeyProperty);

                    errormessage = "OnUpdate";

                    // One context, built from the business entity, is shared by every evaluator in
                    // the loop.
                    var evaluatorContext = new ValueEvaluatorContext(businessEntity);
                    var entityProperties = businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityName == baseEntity.Configuration.Name);
                    foreach (BusinessEntityProperty bep in entityProperties)
                    {
                        if (bep.Mapping.Source != null)
                        {
                            if (bep.Mapping.Source.OnUpdate)
                            {
                                // Finds the base property that this business property maps to.
                                // Source values are written to it.
                                var baseProperty = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bep.Base.Mapping.BaseEntityPropertyName);
                                var evaluator = new ValueEvaluator(evaluatorContext, "SilverOleDBBusinessObject.Update: ");
                                // Tries Identifier as a basement call first. Only when that
                                // returns false is IdentifierBasementCall tried.
                                if (
                                    evaluator.EvaluateBasementCall(
                                        bep.Mapping.Source.Identifier,
                                        bep.Mapping.Source.BasementDomain,
                                        bep.Mapping.Source.BasementIdentifier)
                                    || evaluator.EvaluateBasementCall(
                                        bep.Mapping.Source.IdentifierBasementCall,
                                        bep.Mapping.Source.BasementDomain,
                                        bep.Mapping.Source.BasementIdentifier))
                                {
                                    if (evaluator.Errors.Count == 0)
                                    {
                                        // Signature sources set only the base property. Other
                                        // basement values set both the business property and its
                                        // base property, so the two stay equal.
                                        if (bep.Mapping.Source.IsSignature)
                                        {
                                            baseProperty.Value = evaluator.Value;
                                        }
                                        else
                                        {
                                            bep.Value = evaluator.Value;
                                            bep.Base.Value = evaluator.Value;
                                        }
                                    }
                                    else
                                    {
                                        // Evaluator errors are copied into errors, but the update
                                        // still goes ahead.
                                        errors.AddRange(evaluator.Errors);
                                    }
                                }

                                // A security-property source overwrites the base property value
                                // whenever it evaluates without errors.
                                if (evaluator.EvaluateSecurityProperty(bep.Mapping.Source.Identifier))
                                {
                                    if (evaluator.Errors.Count == 0)
                                    {
                                        baseProperty.Value = evaluator.Value;
                                    }
                                    else
                                    {
                                        errors.AddRange(evaluator.Errors);
                                    }
                                }

                                if (evaluator.EvaluateConstant(bep.Mapping.Source.Identifier))
                                {
                                    if (evaluator.Errors.Count == 0)
                                    {
                                        // Constants are applied only when signature alteration is
                                        // not allowed. When it is allowed, the existing value is
                                        // kept.
                                        if (!allowSignatureAlteration)
                                        {
                                            baseProperty.Value = evaluator.Value;
                                        }
                                    }
                                    else
                                    {
                                        errors.AddRange(evaluator.Errors);
                                    }
                                }
                            }
                        }
                    }

                    errormessage = "UpdateBuilder";
                    var updateBuilder = new SQLUpdateBuilder(baseEntity.Configuration.BaseEntity.Domains.OleDB.Type);
                    updateBuilder.TableName = SQLTableName(baseEntity, updateBuilder.SQLNameQualifier);
                    foreach (BaseEntityProperty keyProperty in keyProperties)
                    {
                        // Finds the business property mapped to this key column, matching both the
                        // base property name and the base entity name.
                        BusinessEntityProperty foreignKeyProperty = businessEntity.Properties.Find(p => p.Mapping.Base.BaseEntityPropertyName == keyProperty.Mapping.BaseEntityPropertyName && p.Mapping.Base.BaseEntityName == keyProperty.Mapping.BaseEntityName);
                        if (foreignKeyProperty != null && foreignKeyProperty.Mapping.IsForeignKeySegment)
                        {
                            var fkProperty = businessEntity.Properties.Find(p => p.Mapping.PropertyName == foreignKeyProperty.Mapping.SynchMasterPropertyName);
                            if (fkProperty != null)
                            {
                                // For a foreign-key segment, the key takes its value from the
                                // master property named by SynchMasterPropertyName, so the WHERE
                                // clause follows the master's current value.
                                keyProperty.Value = fkProperty.Value;
                            }
                        }

                        // CreateKeyColumn returns null for a key whose value is null.
                        updateBuilder.PrimaryKeyColumns.Add(CreateKeyColumn(keyProperty, updateBuilder.SQLNameQualifier));
                    }

                    Silver.Security.Encryptor encryptor = null;
                    // Built after the key synchronization above. For a key that is not composed,
                    // the encryptor is therefore seeded with the synchronized key value.
                    if (baseEntity.Properties.Exists(p => p.Mapping.InputControl.UseEncryption) && primaryKeyProperty.ValueToString.Length > 0)
                    {
                        encryptor = new Silver.Security.Encryptor(GenerateKey(primaryKeyProperty.ValueToString));
                    }

                    // Only promoted properties are considered for SET.
                    var entityPropertiesForUpdate = GetBaseEntityProperties(baseEntity, businessEntity);
                    string sql = "";
                    foreach (BaseEntityProperty bep in entityPropertiesForUpdate)
                    {
                        if (!bep.Mapping.InputControl.ReadOnly && bep.Mapping.Domains.OleDB.DataColumnName.Length > 0)
                        {
                            if (!keyProperties.Exists(p => p.Mapping.BaseEntityPropertyName == bep.Mapping.BaseEntityPropertyName))
                            {
                                if (bep.Mapping.DataType.ToLower() == "oledbimage")
                                {
                                    // An image property whose value is present but renders as an
                                    // empty string is replaced with DBNull. CreateColumn then
                                    // turns that into a null column value, clearing the stored
                                    // image.
                                    if (bep.Value != null && bep.ValueToString.Length == 0)
                                    {
                                        bep.Value = DBNull.Value;
                                    }
                                }
                                updateBuilder.Columns.Add(CreateColumn(bep, updateBuilder.SQLNameQualifier, encryptor));
                            }
                        }
                    }

                    // An empty statement means nothing was executed, yet success is still set to
                    // true.
                    sql = updateBuilder.Statement();

                    if (sql.Length > 0)
                    {
                        // From here on, a failure message includes the full SQL.
                        errormessage = "SQL: " + sql;
                        var conn = new OleDbConnection(baseEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);
                        var command = new OleDbCommand(sql, conn);
                        foreach (SQLColumn column in updateBuilder.Columns.FindAll(p => p.ValueType == SQLValueType.Parameter))
                        {
                            var p = new OleDbParameter();
                            p.OleDbType = OleDbType.LongVarBinary;
                            p.ParameterName = "@P" + (command.Parameters.Count + 1).ToString();
                            p.Value = column.Value;
                            command.Parameters.Add(p);
                        }
                        command.Connection = conn;
                        conn.Open();
                        command.ExecuteNonQuery();
                        command.Connection.Close();
                    }
                    success = true;
                }
                catch (Exception exc)
                {
                    errors.Add(new Error("SilverOleDBBusinessObject[" + baseEntity.Configuration.Name + "].Update: " + exc.Message + " - " + errormessage));
                }
            }
            // Success depends only on reaching the end of the try block; evaluator errors added
            // earlier do not make it false.
            return success;
        }

        /// <summary>
        /// Deletes the row identified by searchEntity's primary key. A composed key is split into
        /// one WHERE column per part. A missing or blank key adds an error without touching the
        /// database, and returns false.
        /// </summary>
        public bool Delete(IBaseEntity searchEntity)
        {
            success = false;

            if (searchEntity != null)
            {
                BaseEntityProperty primaryKeyProperty = searchEntity.Properties.Find(bep => bep.Mapping.PrimaryKey);
                if (primaryKeyProperty.Value != null && primaryKeyProperty.ValueToString.Length > 0)
                {
                    var deleteBuilder = new SQLDeleteBuilder(searchEntity.Configuration.BaseEntity.Domains.OleDB.Type);
                    deleteBuilder.TableName = SQLTableName(searchEntity, deleteBuilder.SQLNameQualifier);

                    // When a composed key's part count does not match its composition,
                    // GetKeyColumns returns no columns, and the statement is built without key
                    // columns.
                    SQLColumns keyColumns = GetKeyColumns(deleteBuilder, searchEntity, primaryKeyProperty);
                    deleteBuilder.PrimaryKeyColumns.AddRange(keyColumns);

                    string sql = deleteBuilder.Statement();
                    var conn = new OleDbConnection(searchEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);
                    var command = new OleDbCommand(sql, conn);
                    try
                    {
                        // The connection is opened through the command, which holds the same
                        // connection object.
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                        conn.Close();
                        success = true;
                    }
                    catch (Exception e)
                    {
                        // The error includes the failing SQL, and success stays false.
                        errors.Add(new Error("SilverOleDBBusinessObject[" + searchEntity.Configuration.Name + "].Delete: " + e.Message + " - SQL: " + sql));
                    }
                }
                else
                {
                    errors.Add(new Error("SilverOleDBBusinessObject[" + searchEntity.Configuration.Name + "].Delete: Key property value is null"));
                }
            }

            return success;
        }

        /// <summary>
        /// Checks uniqueness. It counts rows whose columns equal every validation property, or are
        /// NULL when the value is null. For an update, it excludes the record being validated
        /// through a not-equal test on the primary key. It returns true when that count is 0, when
        /// no validation value is non-blank, or when the count cell is null.
        /// </summary>
        public bool Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod)
        {
            // This local shadows the shared success field, which Validate therefore leaves
            // unchanged.
            bool success = true;

            BaseEntityProperty primaryKeyProperty = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey);

            // The query runs only if at least one validation property has a non-blank value.
            // Otherwise the check passes.
            if (validationProperties.Find(p => p.ValueToString.Length > 0) != null)
            {
                var conn = new OleDbConnection(baseEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString);

                var queryBuilder = new SilverQueryBuilder(baseEntity.Configuration.BaseEntity.Domains.OleDB.Type, true);

                queryBuilder.AppendFrom(
                    queryBuilder.SQLNameQualifier.QualifyTableName(
                        baseEntity.Configuration.BaseEntity.Domains.OleDB.DataTableName));

                foreach (BaseEntityProperty property in validationProperties)
                {
                    // A non-null value becomes an equality test, even when its string is empty.
                    // Only a null value becomes an IS NULL test.
                    if (property.Value != null)
                    {
                        queryBuilder.AppendWhere(
                            queryBuilder.SQLNameQualifier.QualifyColumnName(property.Mapping.Domains.OleDB.DataColumnName),
                            property.Mapping.DataType,
                            property.ValueToString,
                            "EQ");
                    }
                    else
                    {
                        queryBuilder.AppendWhere(
                            queryBuilder.SQLNameQualifier.QualifyColumnName(property.Mapping.Domains.OleDB.DataColumnName), "IsNull");
                    }
                }

                // For example, validating a unique email on update adds "primary key NE current
                // key", so the record's own row is not counted as a duplicate. This is skipped
                // when the key itself is among the validation properties.
                if (crudMethod.ToLower() == "update" && validationProperties.Find(p => p.Mapping.PrimaryKey) == null)
                {
                    queryBuilder.AppendWhere(
                        queryBuilder.SQLNameQualifier.QualifyColumnName(primaryKeyProperty.Mapping.Domains.OleDB.DataColumnName),
                        primaryKeyProperty.Mapping.DataType,
                        primaryKeyProperty.ValueToString,
                        "NE");
                }

                var command = new OleDbCommand(queryBuilder.SQL, conn);
                conn.Open();
                var data = new DataSet();
                var adapter = new OleDbDataAdapter(command);
                adapter.Fill(data);
                conn.Close();

                if (0 < data.Tables[0].Rows.Count)
                {
                    object countObj = data.Tables[0].Rows[0][0];
                    if (countObj != DBNull.Value && countObj != null)
                        success = ((int)countObj == 0);
                }
            }

            return success;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        public string ConfigurationServiceAddress
        {
            // The getter returns an empty string and the setter discards any value given.
            get { return ""; }
            set { }
        }

        public BusinessObjectConfiguration Configuration
        {
            get { return configuration; }
            // Assigning a configuration also renames this object, and a null value throws here.
            set { configuration = value; name = configuration.Name; }
        }

        public BusinessEntityProperties SecurityProperties
        {
            get { return securityProperties; }
            set { securityProperties = value; }
        }

        public IUserAccessTokenProvider UserAccessTokenProvider
        {
            get { return userAccessTokenProvider; }
            set { userAccessTokenProvider = value; }
        }

        #endregion ISilverBusinessObject Members

        #region Utility methods

        /// <summary>
        /// Builds WHERE columns for the key. A composed value is split on '|' and the composition
        /// on ';', and parts are paired by position. For example, "OrderId;LineNo" with "17|3"
        /// gives OrderId=17 and LineNo=3, each carrying its property's data type. When the counts
        /// differ, the result is empty. Composition names with no matching property are skipped.
        /// </summary>
        private SQLColumns GetKeyColumns(SQLStatementBase statementBase, IBaseEntity baseEntity, BaseEntityProperty primaryKeyProperty)
        {
            var columns = new SQLColumns(statementBase.OleDBType);

            if (primaryKeyProperty.Mapping.PrimaryKeyComposition.Length > 0)
            {
                string[] keyValues = primaryKeyProperty.ValueToString.Split('|');
                string[] keyProps = primaryKeyProperty.Mapping.PrimaryKeyComposition.Split(';');
                if (keyValues.Length == keyProps.Length)
                {
                    // Set key properties
                    for (int keyIndex = 0; keyIndex < keyProps.Length; keyIndex++)
                    {
                        BaseEntityProperty property = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == keyProps[keyIndex]);
                        if (property != null)
                        {
                            columns.Add(
                                new SQLColumn(
                                    statementBase.SQLNameQualifier.QualifyColumnName(property.Mapping.Domains.OleDB.DataColumnName),
                                    keyValues[keyIndex],
                                    property.Mapping.DataType));
                        }
                    }
                }
            }
            else
            {
                // In the single-key case, the column name is used as mapped, without going through
                // the name qualifier.
                columns.Add(
                    new SQLColumn(
                        primaryKeyProperty.Mapping.Domains.OleDB.DataColumnName,
                        primaryKeyProperty.Value,
                        primaryKeyProperty.Mapping.DataType));
            }
            return columns;
        }

        /// <summary>
        /// Each property with a non-blank value and a mapped column becomes a column with a
        /// qualified name, the raw Value and its data type. Blank properties add no criterion.
        /// </summary>
        private SQLColumns GetSearchColumns(SQLStatementBase statementBase, List<BaseEntityProperty> searchProperties)
        {
            var columns = new SQLColumns(statementBase.OleDBType);
            foreach (BaseEntityProperty bep in searchProperties)
            {
                if (bep.ValueToString.Length > 0 && bep.Mapping.Domains.OleDB.DataColumnName.Length > 0)
                {
                    columns.Add(
                        new SQLColumn(
                            statementBase.SQLNameQualifier.QualifyColumnName(bep.Mapping.Domains.OleDB.DataColumnName),
                            bep.Value,
                            bep.Mapping.DataType));
                }
            }
            return columns;
        }

        /// <summary>
        /// Writes each part of a composed key value onto its component property, as strings and in
        /// composition order. For example, "17|3" against "OrderId;LineNo" sets OrderId to "17" and
        /// LineNo to "3". Keys that are not composed are left alone.
        /// </summary>
        private void SetKeyProperties(IBaseEntity baseEntity, BaseEntityProperty primaryKeyProperty)
        {
            if (primaryKeyProperty.Mapping.PrimaryKeyComposition.Length > 0)
            {
                string[] keyValues = primaryKeyProperty.ValueToString.Split('|');
                string[] keyProps = primaryKeyProperty.Mapping.PrimaryKeyComposition.Split(';');
                if (keyValues.Length == keyProps.Length)
                {
                    // Set key properties
                    int keyIndex = 0;
                    for (; keyIndex < keyProps.Length; keyIndex++)
                    {
                        BaseEntityProperty property = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == keyProps[keyIndex]);
                        if (property != null)
                        {
                            property.Value = keyValues[keyIndex];
                        }
                    }
                }
                else
                {
                    // A part-count mismatch, such as "17" against two names, leaves every
                    // component untouched and records an error.
                    errors.Add(new Error("Primary key value does not match its composition."));
                }
            }
        }

        /// <summary>
        /// Returns the component properties of a composed key in composition order, skipping names
        /// with no matching property. For a key that is not composed, it returns a list holding
        /// only the primary key.
        /// </summary>
        private List<BaseEntityProperty> GetKeyProperties(IBaseEntity baseEntity, BaseEntityProperty primaryKeyProperty)
        {
            var keys = new List<BaseEntityProperty>();

            if (primaryKeyProperty.Mapping.PrimaryKeyComposition.Length > 0)
            {
                string[] keyProps = primaryKeyProperty.Mapping.PrimaryKeyComposition.Split(';');
                for (int keyIndex = 0; keyIndex < keyProps.Length; keyIndex++)
                {
                    var propertyName = keyProps[keyIndex];
                    BaseEntityProperty property = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == propertyName);
                    if (property != null)
                    {
                        keys.Add(property);
                    }
                }
            }
            else
            {
                keys.Add(primaryKeyProperty);
            }
            return keys;
        }

        /// <summary>
        /// Picks the properties that the business entity promotes for this base entity. When the
        /// counts are equal, the whole list is returned without comparing names. Either way, the
        /// items are the entity's own property objects, so values set on them update the entity.
        /// </summary>
        private List<BaseEntityProperty> GetBaseEntityProperties(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            var promoted = businessEntity.GetPromotedProperties(baseEntity.Configuration.Name);
            return (baseEntity.Properties.Count == promoted.Count) ? baseEntity.Properties : baseEntity.Properties.FindAll(p => promoted.Contains(p.Mapping.BaseEntityPropertyName));
        }

        private void ComposePrimaryKeyValue(IBaseEntity baseEntity, BaseEntityProperty primaryKeyProperty)
        {
            List<BaseEntityProperty> keys = GetKeyProperties(baseEntity, primaryKeyProperty);
            // Joins the component values with '|' in composition order, for example 17 and 3 into
            // "17|3". Components missing from the entity drop out of the joined value.
            primaryKeyProperty.Value = string.Join("|", keys.ConvertAll<string>(p => p.ValueToString).ToArray());
        }

        private string SQLTableName(IBaseEntity baseEntity, SQLNameQualifierEx sqlNameQualifier)
        {
            // Qualifies the table name with the configured schema, quoted according to the
            // builder's provider type.
            return sqlNameQualifier.QualifyTableName(
                baseEntity.Configuration.BaseEntity.Domains.OleDB.Schema, baseEntity.Configuration.BaseEntity.Domains.OleDB.DataTableName);
        }

        /// <summary>
        /// Turns one property into an insert or update column, converting its value according to
        /// the mapped data type, which is matched case-insensitively. It returns null for a boolean
        /// with a blank value and for any oledbblob property.
        /// </summary>
        private SQLColumn CreateColumn(BaseEntityProperty property, SQLNameQualifierEx sqlNameQualifier, Security.IEncryptor encryptor)
        {
            string name = sqlNameQualifier.QualifyColumnName(property.Mapping.Domains.OleDB.DataColumnName);
            string dataType = property.Mapping.DataType;
            object value = property.Value;
            switch (dataType.ToLower())
            {
                case "guid":
                    if (property.ValueToString.Length == 0)
                    {
                        // A blank Guid is written as a null value rather than an empty string.
                        value = null;
                    }
                    break;
                case "boolean":
                    if (property.ValueToString.Length > 0)
                    {
                        value = property.Value;
                    }
                    else
                    {
                        // A blank boolean produces no column at all.
                        return null;
                    }
                    break;
                case "datetime":
                case "time":
                    if (property.ValueToString.Length > 0)
                    {
                        value = property.Value;
                    }
                    else
                    {
                        value = null;
                    }
                    break;
                case "date":
                    if (property.ValueToString.Length > 0)
                    {
                        DateTime dt;
                        // DateTime.TryParse uses the current culture. A parsed value is cut to
                        // midnight, and text that cannot be parsed is written as null.
                        if (DateTime.TryParse(property.ValueToString, out dt))
                        {
                            value = dt.Date;
                        }
                        else
                        {
                            value = null;
                        }
                    }
                    else
                    {
                        value = null;
                    }
                    break;
                case "string":
                    // Hashing for saved-encoded strings takes precedence over encryption. An
                    // encryption-marked string with no encryptor is written as plain text.
                    if (property.Mapping.InputControl.SaveEncoded)
                    {
                        value = SecurityUtils.HashCode(property.ValueToString);
                    }
                    else if (property.Mapping.InputControl.UseEncryption && encryptor != null)
                    {
                        value = encryptor.Encrypt(property.ValueToString);
                    }
                    else
                    {
                        value = property.ValueToString;
                    }
                    break;
                case "int":
                    if (property.ValueToString.Length > 0)
                    {
                        // int.Parse throws FormatException on non-numeric text, which the calling
                        // method's catch turns into an error. A blank value becomes 0, not null.
                        value = int.Parse(property.ValueToString);
                    }
                    else
                    {
                        value = 0;
                    }
                    break;
                case "float":
                    if (property.ValueToString.Length > 0)
                    {
                        // Parsed with the current culture. A blank value becomes 0f.
                        value = float.Parse(property.ValueToString);
                    }
                    else
                    {
                        value = (float)0;
                    }
                    break;
                case "oledbimage":
                    // Both null and DBNull become a null column value; any other value is passed
                    // through unchanged.
                    if (property.Value != null && property.Value != DBNull.Value)
                    {
                        value = property.Value;
                    }
                    else
                    {
                        value = null;
                    }
                    break;
                case "oledbblob":
                    // Blob properties are never written through this path.
                    return null;
                default:
                    // Types not listed above are written as their string form.
                    value = property.ValueToString;
                    break;
            }
            return new SQLColumn(name, value, dataType);
        }

        /// <summary>
        /// Convenience overload that looks up the primary key property and builds its key column.
        /// </summary>
        private SQLColumn CreateKeyColumn(IBaseEntity baseEntity, SQLNameQualifierEx sqlNameQualifier)
        {
            return CreateKeyColumn(baseEntity.Properties.Find(bep => bep.Mapping.PrimaryKey), sqlNameQualifier);
        }

        private SQLColumn CreateKeyColumn(BaseEntityProperty keyProperty, SQLNameQualifierEx sqlNameQualifier)
        {
            // A key with a null value yields no column.
            if (keyProperty.Value == null) return null;
            return new SQLColumn(
                sqlNameQualifier.QualifyColumnName(keyProperty.Mapping.Domains.OleDB.DataColumnName),
                keyProperty.Value,
                keyProperty.Mapping.DataType);
        }

        /// <summary>
        /// One hashing round.
        /// </summary>
        private string GenerateKey(string seed) { return GenerateKey(seed, 1); }

        /// <summary>
        /// Applies SecurityUtils.HashCode to the seed once per iteration, so 2 iterations give
        /// HashCode(HashCode(seed)). An empty seed returns an empty string without hashing; callers
        /// in this class only pass non-empty key values.
        /// </summary>
        private string GenerateKey(string seed, int iterations)
        {
            string result = "";
            if (seed.Length > 0)
            {
                result = seed;
                for (int index = 0; index < iterations; index++)
                    result = SecurityUtils.HashCode(result);
            }
            return result;
        }
        #endregion
    }
}
