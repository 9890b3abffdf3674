/*
 * Runs an extended search for an entity once the main entity has a key value, and folds a single
 * match back into the entity collection. Criteria are set on a fresh copy of the entity from the
 * where-append settings of its first linked list, for the ESERepository, OleDB, ESE and OData
 * domains. Values come from the main entity, the session security properties or the setting
 * itself. If any criterion was set, the first linked list is queried. Exactly one hit replaces the
 * entity's data and configuration, and for the selected entity each linked list of the copy gets
 * its own criteria and query. The first linked list is then dropped and the rest are renumbered.
 */
using Silver.Configuration;
using Silver.Configuration.ESE;
using Silver.Configuration.ESERepository;
using Silver.Configuration.OData;
using Silver.Configuration.OleDB;
using Silver.Core;
using System;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Binding strategy that treats the first linked list of an entity as a lookup. The record it
    /// finds becomes the entity's own data, and its remaining linked lists become the entity's
    /// child lists.
    /// </summary>
    public class ExtendedListSearchDataBindStrategy : DataBindStrategy
    {
        /// <summary>
        /// Fills sbe from a search driven by configuration and updates the matching entry in
        /// businessEntities in place. Problems go into errors, mostly instead of being thrown. The
        /// instantiateSilverBusinessEntity callback creates every new entity used here.
        /// addDebugMessage receives each executed SQL statement with a label. retrievePer is passed
        /// through as the page size of every GetEntities call, which always starts at 0.
        /// </summary>
        public override void Bind(
            SilverBusinessEntity sbe,
            SilverBusinessEntity mainBusinessEntity,
            SilverBusinessEntities businessEntities,
            SilverBusinessObjects businessObjects,
            string primaryKeyValue,
            string selectedBusinessEntity,
            BusinessEntityProperties securityProperties,
            Errors errors,
            ConfigurationStore configurationStore,
            int retrievePer,
            ref bool signatureCollision,
            Func<SilverBusinessEntityConfiguration,SilverBusinessEntity> instantiateSilverBusinessEntity,
            Action<string, string> addDebugMessage
            )
        {
            // The method does nothing at all when the main entity has no key value. In that case
            // no search runs, no linked list is removed and no indexes change.
            if (mainBusinessEntity.Data.KeyProperty.Value != null)
            {
                // The criteria go onto a separate entity built from sbe's configuration, so sbe
                // itself is never filled with search values. This copy also supplies the linked
                // lists that are handed back at the end.
                SilverBusinessEntity extendedListEntity = instantiateSilverBusinessEntity(sbe.Configuration);

                // Values for "BusinessEntityProperty:" settings are read from this entity, located
                // by its main behaviour flag, and not from the mainBusinessEntity parameter. If no
                // entity has the flag, mainEntity is null and those lookups throw inside their try
                // blocks, so the failure only appears in errors.
                SilverBusinessEntity mainEntity = businessEntities.Find(p => p.BehaviourIsMain);
                // This becomes true only when at least one AssignSearchProperty call reports
                // success. If no criterion was applied, the extended search and all the copying
                // after it are skipped.
                Boolean searched = false;

                // Four nearly identical domain blocks follow, one each for ESERepository, OleDB,
                // ESE and OData. Each domain that is configured applies its appends to the same
                // extendedListEntity, in that order. Each block needs its own loop because every
                // domain has its own where-append type.
                if (sbe.LinkedLists[0].Configuration.Domains.ESERepository is not null)
                {
                    // The null-conditional also covers a missing QueryExtensions: it yields null,
                    // and the whole block is skipped.
                    if (sbe.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions?.Where is not null)
                    {
                        // Each append names a target property on the search entity (PropertyName),
                        // a source (PropertyValue) and a comparison (Operator). The prefix of
                        // PropertyValue decides where the value comes from.
                        foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend queryWhere in sbe.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions.Where.Appends)
                        {
                            // A value of the form "BusinessEntityProperty:Name" is taken from the
                            // same-named property of the main entity.
                            if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                            {
                                // For example, "BusinessEntityProperty:CustomerId" gives
                                // "CustomerId", which is then looked up on the main entity.
                                string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                try
                                { 
                                    // The target is looked up on the fresh search entity, not on
                                    // sbe.
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var mainEntityProperty = mainEntity.Data.FindBusinessEntityProperty(propertyName);                                        
                                    // Any exception from the two lookups, or from reading Value on
                                    // a missing result, is caught below. It is added to errors as
                                    // a message only, and the loop goes on to the next append.
                                    if(AssignSearchProperty(sbeProperty, mainEntityProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                            {
                                // A value of the form "SilverSession.Name" is taken from the
                                // security properties passed in. For example,
                                // "SilverSession.UserId" matches the security property whose
                                // mapping PropertyName is "UserId".
                                string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");

                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    // The match is on Mapping.PropertyName, not on the property's
                                    // own name. If nothing matches, reading Value fails and the
                                    // catch records it.
                                    var sessionProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                    if (AssignSearchProperty(sbeProperty, sessionProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    // With neither prefix, PropertyValue is used as the literal
                                    // search value.
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    if (AssignSearchProperty(sbeProperty, queryWhere.PropertyValue, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                        }
                    }
                }

                // OleDB appends are handled the same way as the ESERepository ones above. The only
                // difference is that the literal branch prefixes its error message with a label.
                if (sbe.LinkedLists[0].Configuration.Domains.OleDB is not null)
                {
                    if (sbe.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions?.Where is not null)
                    {
                        foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend queryWhere in sbe.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                        {
                            if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var mainEntityProperty = mainEntity.Data.FindBusinessEntityProperty(propertyName);                                       
                                    if (AssignSearchProperty(sbeProperty, mainEntityProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var sessionProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                    if (AssignSearchProperty(sbeProperty, sessionProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    if (AssignSearchProperty(sbeProperty, queryWhere.PropertyValue, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    // The label names the OleDB query extensions, which tells this
                                    // error apart from the unlabelled messages of the other
                                    // branches.
                                    errors.Add(new Error("SilverBusinessController.DataBind.OleDBQueryExtensions: " + error.Message));
                                }
                            }
                        }
                    }
                }

                // ESE appends use the same three-way value resolution on the same search entity.
                if (sbe.LinkedLists[0].Configuration.Domains.ESE is not null)
                {
                    if (sbe.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions?.Where is not null)
                    {
                        foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend queryWhere in sbe.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions.Where.Appends)
                        {
                            if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var mainEntityProperty = mainEntity.Data.FindBusinessEntityProperty(propertyName);                                       
                                    if (AssignSearchProperty(sbeProperty, mainEntityProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var sessionProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                    if (AssignSearchProperty(sbeProperty, sessionProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    if (AssignSearchProperty(sbeProperty, queryWhere.PropertyValue, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    // The label marks errors from ESE literal values. The other
                                    // two ESE branches add the bare exception message.
                                    errors.Add(new Error("SilverBusinessController.DataBind.ESEQueryExtensions: " + error.Message));
                                }
                            }
                        }
                    }
                }

                // OData appends use the same resolution. Once this block finishes, searched
                // reflects all four domains.
                if (sbe.LinkedLists[0].Configuration.Domains.OData is not null)
                {
                    if (sbe.LinkedLists[0].Configuration.Domains.OData.QueryExtensions?.Where is not null)
                    {
                        foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend queryWhere in sbe.LinkedLists[0].Configuration.Domains.OData.QueryExtensions.Where.Appends)
                        {
                            if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var mainEntityProperty = mainEntity.Data.FindBusinessEntityProperty(propertyName);                                        
                                    if (AssignSearchProperty(sbeProperty, mainEntityProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                            {
                                string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    var sessionProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                    if (AssignSearchProperty(sbeProperty, sessionProperty.Value, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    errors.Add(new Error(error.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    var sbeProperty = extendedListEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                    if (AssignSearchProperty(sbeProperty, queryWhere.PropertyValue, queryWhere.Operator))
                                        searched = true;
                                }
                                catch (Exception error)
                                {
                                    // The label marks errors from OData literal values.
                                    errors.Add(new Error("SilverBusinessController.DataBind.ODataQueryExtensions: " + error.Message));
                                }
                            }
                        }
                    }
                }


                // The search runs only when a criterion exists. Without this check, GetEntities
                // would be called with an empty criteria entity.
                if (searched)
                {

                    //Run the extended search for the main businesentity
                    sbe.LinkedLists[0].GetEntities(extendedListEntity, businessObjects, 0, retrievePer);
                    // The GetEntities call just above fills sbe's first linked list, using
                    // extendedListEntity as the criteria. Its SQL is passed to the debug callback,
                    // and any errors recorded on that list are copied into the shared errors
                    // collection.
                    addDebugMessage(sbe.LinkedLists[0].Base.SqlStatement, "ExtendedListSearch [" + sbe.LinkedLists[0].Configuration.UiName + "]");
                    foreach (Error error in sbe.LinkedLists[0].Base.Errors)
                        errors.Add(error);

                    // Only an exact single hit is bound. With zero or several rows, the entity
                    // keeps its current data, although the first linked list is still removed
                    // below.
                    if (sbe.LinkedLists[0].Count == 1)
                    {
                        //Walk through the properties in the datatable
                        SilverBusinessEntity extendedListEntityFirstRecord = sbe.LinkedLists[0][0];
                        // Navigation URLs are built first, so the loop below can see which
                        // properties have one. When the configuration comes from the session
                        // store, "&ConfigStore=Session" is appended to each non-empty URL. For
                        // example, "Edit.aspx?Id=7" becomes "Edit.aspx?Id=7&ConfigStore=Session",
                        // while empty URLs stay empty.
                        extendedListEntityFirstRecord.Data.ConstructNavigateUrls();
                        foreach (var property in extendedListEntityFirstRecord.Data.Properties)
                        {
                            // Skipping empty URLs keeps properties without navigation free of a
                            // stray parameter.
                            if (property.NavigateUrl.Length > 0)
                            {
                                // Below this check, the entity in businessEntities with sbe's
                                // configuration name gets the found record's Data and then its
                                // Configuration. The linked lists are then bound only if that
                                // record has a key value and sbe is the selected entity.
                                if (configurationStore == ConfigurationStore.Session)
                                    property.NavigateUrl = property.NavigateUrl + "&ConfigStore=Session";
                            }
                        }

                        //Assign it to the property in SilverBusinessEntities businessEntities
                        businessEntities.Find(delegate (SilverBusinessEntity p) { return p.Configuration.Name == sbe.Configuration.Name; }).Data
                            = extendedListEntityFirstRecord.Data;
                        //Assign it to the property in SilverBusinessEntities businessEntities
                        businessEntities.Find(delegate (SilverBusinessEntity p) { return p.Configuration.Name == sbe.Configuration.Name; }).Configuration
                            = extendedListEntityFirstRecord.Configuration;

                        //Bind the linked lists also...
                        if (extendedListEntityFirstRecord.Data.KeyProperty.Value != null)
                        {
                            //If this is the selected businessentity but a main behaviour
                            if (selectedBusinessEntity == sbe.Configuration.Name)
                            {
                                // The loop runs over the linked lists of the fresh copy, including
                                // the first one, which is removed after the loop. Each list gets a
                                // new criteria entity and is queried separately.
                                foreach (SilverBusinessEntityList linkedSilverBusinessEntityList in extendedListEntity.LinkedLists)
                                {                                    
                                    // Each list's criteria entity is built from that list's entity
                                    // configuration and then switched into search mode with the
                                    // list configuration. Its properties can then take values and
                                    // operators.
                                    SilverBusinessEntity linkedSilverBusinessEntity = instantiateSilverBusinessEntity(linkedSilverBusinessEntityList.EntityConfiguration);
                                    linkedSilverBusinessEntity.MakeSearchEntity(linkedSilverBusinessEntityList.Configuration);

                                    // Here the append sources are the record just found, through
                                    // "BusinessEntityProperty:", or the security properties,
                                    // through "SilverSession.". A target or source that is missing
                                    // is reported as "Property not found" and the assignment is
                                    // skipped, instead of relying on an exception.
                                    if (linkedSilverBusinessEntityList.Configuration.Base.Domains is not null)
                                    {
                                        // The four domain blocks run in turn on the same linked
                                        // criteria entity. Each one sets Value and SearchOperator
                                        // directly instead of calling AssignSearchProperty.
                                        if (linkedSilverBusinessEntityList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where is not null)
                                        {
                                            foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend queryWhere in linkedSilverBusinessEntityList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where.Appends)
                                            {
                                                //Check for something like BusinessEntityProperty:TaxYear.TaxYear.Number
                                                //We do this to populate a field with data from the businessentity we have just retrieved for the view in question.
                                                if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                {
                                                    // The name after the prefix is resolved against the
                                                    // retrieved first record, not the main entity. This
                                                    // lets a child list be filtered by a field of the
                                                    // record that was just found.
                                                    string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                    try
                                                    {
                                                        // Property is used for the lookup here, and its
                                                        // result is checked for null below. The top-level
                                                        // blocks use FindBusinessEntityProperty inside
                                                        // try/catch instead.
                                                        var sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        var sbeEntityProperty = extendedListEntityFirstRecord.Data.Property(propertyName);
                                                        // The assignment happens only when both the target
                                                        // and the source exist. Otherwise one error names
                                                        // the source property, even if it was the target
                                                        // that was missing.
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        // Exceptions thrown by the lookups are reported with
                                                        // the source property name in front.
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                                                {
                                                    // Session values are matched on the security
                                                    // property's mapping name, just as in the top-level
                                                    // search.
                                                    string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                                    try
                                                    {
                                                        BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        // A session property with no match gives null here,
                                                        // and this is reported through the check below
                                                        // rather than thrown.
                                                        BusinessEntityProperty sbeEntityProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else
                                                {
                                                    // Literal values have no try block here, so an
                                                    // exception from Property would leave Bind.
                                                    BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                    if (sbeProperty is not null)
                                                    {
                                                        // The ESERepository literal branch copies only the
                                                        // value and the operator.
                                                        sbeProperty.Value = queryWhere.PropertyValue;
                                                        sbeProperty.SearchOperator = queryWhere.Operator;
                                                    }
                                                    else
                                                        errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + queryWhere.PropertyName + "]"));
                                                }
                                            }
                                        }

                                        // The OleDB appends for the linked list use the same
                                        // source resolution. Its literal branch also copies the
                                        // in-list settings.
                                        if (linkedSilverBusinessEntityList.Configuration.Base.Domains.OleDB.QueryExtensions.Where is not null)
                                        {
                                            foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend queryWhere in linkedSilverBusinessEntityList.Configuration.Base.Domains.OleDB.QueryExtensions.Where.Appends)
                                            {
                                                //Check for something like BusinessEntityProperty:TaxYear.TaxYear.Number
                                                //We do this to populate a field with data from the businessentity we have just retrieved for the view in question.
                                                if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                    try
                                                    {
                                                        // The target lookup here uses
                                                        // FindBusinessEntityProperty, while the neighbouring
                                                        // branches use Property. Both results go through the
                                                        // same null check.
                                                        BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                                        BusinessEntityProperty sbeEntityProperty = extendedListEntityFirstRecord.Data.Property(propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                                    try
                                                    {
                                                        BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        BusinessEntityProperty sbeEntityProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else
                                                {
                                                    // In the OleDB literal branch, a missing target adds
                                                    // an error, and the append's in-list settings are
                                                    // skipped together with its value.
                                                    BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                    if (sbeProperty is not null)
                                                    {
                                                        sbeProperty.Value = queryWhere.PropertyValue;
                                                        sbeProperty.SearchOperator = queryWhere.Operator;
                                                        // InValues and InLookUp are copied onto the property
                                                        // together with the operator, so an operator that
                                                        // compares against a list has its list available.
                                                        sbeProperty.SearchOperatorInValues = queryWhere.InValues;
                                                        sbeProperty.SearchOperatorInLookUp = queryWhere.InLookUp;
                                                    }
                                                    else
                                                        errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + queryWhere.PropertyName + "]"));
                                                }
                                            }
                                        }

                                        // ESE appends for the linked list also copy the in-list
                                        // settings in their literal branch.
                                        if (linkedSilverBusinessEntityList.Configuration.Base.Domains.ESE.QueryExtensions.Where is not null)
                                        {
                                            foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend queryWhere in linkedSilverBusinessEntityList.Configuration.Base.Domains.ESE.QueryExtensions.Where.Appends)
                                            {
                                                //Check for something like BusinessEntityProperty:TaxYear.TaxYear.Number
                                                //We do this to populate a field with data from the businessentity we have just retrieved for the view in question.
                                                if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                    try
                                                    {
                                                        var sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        var sbeEntityProperty = extendedListEntityFirstRecord.Data.Property(propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                                    try
                                                    {
                                                        // This session branch looks up the target with
                                                        // FindBusinessEntityProperty, and its result is then
                                                        // null-checked like the others.
                                                        BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.FindBusinessEntityProperty(queryWhere.PropertyName);
                                                        BusinessEntityProperty sbeEntityProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else
                                                {
                                                    // The ESE literal branch copies the same four fields
                                                    // as the OleDB one.
                                                    BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                    if (sbeProperty is not null)
                                                    {
                                                        sbeProperty.Value = queryWhere.PropertyValue;
                                                        sbeProperty.SearchOperator = queryWhere.Operator;
                                                        sbeProperty.SearchOperatorInValues = queryWhere.InValues;
                                                        sbeProperty.SearchOperatorInLookUp = queryWhere.InLookUp;
                                                    }
                                                    else
                                                        errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + queryWhere.PropertyName + "]"));
                                                }
                                            }
                                        }

                                        // The OData appends for the linked list close the
                                        // sequence. Its literal branch copies only the value and
                                        // the operator, as the ESERepository one does.
                                        if (linkedSilverBusinessEntityList.Configuration.Base.Domains.OData.QueryExtensions.Where is not null)
                                        {
                                            foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend queryWhere in linkedSilverBusinessEntityList.Configuration.Base.Domains.OData.QueryExtensions.Where.Appends)
                                            {
                                                //Check for something like BusinessEntityProperty:TaxYear.TaxYear.Number
                                                //We do this to populate a field with data from the businessentity we have just retrieved for the view in question.
                                                if (queryWhere.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                    try
                                                    {
                                                        // The target and the source are both resolved before
                                                        // the check below.
                                                        var sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        var sbeEntityProperty = extendedListEntityFirstRecord.Data.Property(propertyName);
                                                        if (sbeProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else if (queryWhere.PropertyValue.StartsWith("SilverSession."))
                                                {
                                                    string propertyName = queryWhere.PropertyValue.Replace("SilverSession.", "");
                                                    try
                                                    {
                                                        // Session-sourced OData values require both the
                                                        // target and the match, the same as the other
                                                        // domains.
                                                        BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                        BusinessEntityProperty sbeEntityProperty = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                        if (sbeProperty is not null && sbeEntityProperty is not null)
                                                        {
                                                            sbeProperty.Value = sbeEntityProperty.Value;
                                                            sbeProperty.SearchOperator = queryWhere.Operator;
                                                        }
                                                        else
                                                            errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + propertyName + "]"));
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        errors.Add(new Error("Property not found [" + propertyName + "]: " + error.Message));
                                                    }
                                                }
                                                else
                                                {
                                                    // A literal OData value is assigned as it stands,
                                                    // and a missing target is reported by name.
                                                    BusinessEntityProperty sbeProperty = linkedSilverBusinessEntity.Data.Property(queryWhere.PropertyName);
                                                    if (sbeProperty is not null)
                                                    {
                                                        sbeProperty.Value = queryWhere.PropertyValue;
                                                        sbeProperty.SearchOperator = queryWhere.Operator;
                                                    }
                                                    else
                                                        errors.Add(new Error("DataBindStrategy.Bind: Property not found [" + queryWhere.PropertyName + "]"));
                                                }
                                            }
                                        }
                                    }

                                    // The query runs once for each linked list, even when no
                                    // append matched, using whatever criteria the list's entity
                                    // now holds. Results land in that list, starting at row 0,
                                    // with retrievePer rows per page.
                                    linkedSilverBusinessEntityList.GetEntities(linkedSilverBusinessEntity, businessObjects, 0, retrievePer);
                                    // Each linked query's SQL goes to the debug callback, labelled
                                    // with the list's UI name.
                                    addDebugMessage(linkedSilverBusinessEntityList.Base.SqlStatement, "Bind ExtendedListSearch LinkedList [" + linkedSilverBusinessEntityList.Configuration.UiName + "]");
                                }
                            }
                        }
                    }
                }
                //Remove the first linkedlist we don't need it in the end.
                extendedListEntity.LinkedLists.Remove(extendedListEntity.LinkedLists[0]);
                //Copy it back to businessentities.
                //This is so the update code running later can update the linkedlists.
                businessEntities.Find(delegate (SilverBusinessEntity p) { return p.Configuration.Name == sbe.Configuration.Name; }).LinkedLists
                    = extendedListEntity.LinkedLists;
                //Renumber the linklists indexes in case the first linkedlist removed messed things up...
                int index = 0;
                // Removing the first list would otherwise leave Index values starting at 1. For
                // example, lists with Index 1, 2 and 3 become 0, 1 and 2. Because businessEntities
                // was given this same LinkedLists object just above, the new numbers are also seen
                // through that entity.
                foreach (SilverBusinessEntityList linkedList in extendedListEntity.LinkedLists)
                {
                    // Indexes follow the current order of the collection, so the first remaining
                    // list always gets 0.
                    linkedList.Index = index;
                    index++;
                }
            }
        }
    }
}
