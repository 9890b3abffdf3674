/*
 * Fetches one entity by primary key and, when it is the selected entity, loads each of its linked
 * lists as a filtered search. Bind fetches sbe, copies its errors into the shared errors
 * collection, and goes on only when the fetched key property has a value. It then flags signature
 * mismatches through the ref signatureCollision flag and tags navigation URLs when configuration
 * is stored in the session. For each linked list it builds a search entity whose conditions come
 * from the where-append entries of four query domains, taken first from the base configuration and
 * then from the list's own. Each condition value is either a literal, a property of the entity in
 * businessEntities marked BehaviourIsMain, or a security property. The filled search entity goes
 * to GetEntities, and the resulting SQL statement is sent to addDebugMessage.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
namespace Silver.BusinessEntities
{
    /// <summary>
    /// A DataBindStrategy whose Bind reads one record and the lists linked to it. Fetch errors and
    /// signature mismatches are reported by adding to the caller's errors collection.
    /// </summary>
    public class MainDataBindStrategy : DataBindStrategy
    {
        /// <summary>
        /// signatureCollision is only ever set to true here and never reset, so the caller must
        /// initialise it and can share it across several Bind calls. retrievePer is passed
        /// unchanged to every linked list's GetEntities call. Linked-list entities are created only
        /// through the instantiateSilverBusinessEntity delegate.
        /// </summary>
        public override void Bind(
            SilverBusinessEntity sbe,
            SilverBusinessEntity mainBusinessEntity,
            SilverBusinessEntities businessEntities,
            SilverBusinessObjects businessObjects,
            string primaryKeyValue,
            string selectedBusinessEntity,
            BusinessEntityProperties securityProperties,
            Silver.Core.Errors errors,
            Silver.Configuration.ConfigurationStore configurationStore,
            int retrievePer,
            ref bool signatureCollision,
            Func<Silver.Configuration.SilverBusinessEntityConfiguration, SilverBusinessEntity> instantiateSilverBusinessEntity,
            Action<string, string> addDebugMessage)
        {
            // Errors from Fetch are copied before the key check, so they reach the caller even
            // when nothing further is bound.
            sbe.Fetch(primaryKeyValue);
            foreach (Silver.Core.Error error in sbe.Errors)
                errors.Add(error);
            // A null key value ends the method here, with no signature check, URL change or
            // linked-list loading.
            if (sbe.Data.KeyProperty.Value != null)
            {
                foreach (BusinessEntityProperty property in sbe.Data.Properties)
                {
                    if (property.Mapping.Source != null)
                    {
                        // Only properties whose mapping has a Source, and whose source is marked
                        // as a signature, take part in the comparison.
                        if (property.Mapping.Source.IsSignature)
                        {
                            // The null-conditional turns a null SourceCalculatedValue into a null
                            // string. Such a property then counts as a collision whenever
                            // ValueToString is not null.
                            if (property.SourceCalculatedValue?.ToString() != property.ValueToString)
                            {
                                // Each mismatching property adds its own error, so several
                                // signature properties can add several entries for one entity,
                                // while the flag simply stays true.
                                signatureCollision = true;
                                errors.Add(new Silver.Core.Error("SilverBusinessController.DataBind(): SignatureCollision occured in " + sbe.Configuration.Name));
                            }
                        }
                    }
                }
                // Every property is visited, but only those with a non-empty NavigateUrl are
                // changed.
                foreach (BusinessEntityProperty property in sbe.Data.Properties)
                {
                    if (property.NavigateUrl.Length > 0)
                    {
                        // The suffix begins with '&', so 'Page.aspx?Id=5' becomes
                        // 'Page.aspx?Id=5&ConfigStore=Session'. No other store changes the URL.
                        if (configurationStore == Silver.Configuration.ConfigurationStore.Session)
                            property.NavigateUrl += "&ConfigStore=Session";
                    }
                }
                // Linked lists are loaded only when the caller's selected entity name equals this
                // entity's configuration name. Otherwise the method ends after the URL pass.
                if (selectedBusinessEntity == sbe.Configuration.Name)
                {
                    foreach (SilverBusinessEntityList linkedList in sbe.LinkedLists)
                    {
                        // Each list gets a fresh entity from the caller's factory delegate. The
                        // new entity shares the parent's LinkedLists collection and is made a
                        // search entity before any append below puts search values on it.
                        SilverBusinessEntity listSBE = instantiateSilverBusinessEntity(linkedList.EntityConfiguration);
                        listSBE.LinkedLists = sbe.LinkedLists;
                        listSBE.MakeSearchEntity(linkedList.Configuration);
                        // Base appends are applied first, then the list's own Domains appends
                        // further down, both onto the same listSBE. Inside this block the OleDB,
                        // ESE, OData and ESERepository objects and their QueryExtensions are
                        // dereferenced without null checks, so each must be present whenever
                        // Base.Domains is.
                        if (linkedList.Configuration.Base.Domains != null)
                        {
                            if (linkedList.Configuration.Base.Domains.OleDB.QueryExtensions.Where != null)
                            {
                                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.OleDB.QueryExtensions.Where.Appends)
                                {
                                    {
                                        // The literal PropertyValue is used unless it carries one
                                        // of two prefixes. For 'BusinessEntityProperty:CustomerId'
                                        // the prefix is removed, leaving 'CustomerId', and the
                                        // value is read from that property of the entity whose
                                        // BehaviourIsMain is true. Both lookups are dereferenced
                                        // directly, so that entity and the named property must
                                        // exist.
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        // 'SilverSession.UserId' becomes 'UserId', which is
                                        // matched against Mapping.PropertyName of the security
                                        // properties, not against Name. No string can start with
                                        // both prefixes, so at most one replacement applies.
                                        // Replace strips every occurrence of the prefix text, not
                                        // only the leading one.
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        // In this domain, an append naming a property the search
                                        // entity does not have is skipped silently.
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                // OleDB conditions forward InValues and InLookUp
                                                // along with the operator.
                                                AssignSearchProperty(property, value, append.Operator, append.InValues, append.InLookUp);
                                            }
                                        }
                                    }
                                }
                            }
                            if (linkedList.Configuration.Base.Domains.ESE.QueryExtensions.Where != null)
                            {
                                // ESE appends resolve their values the same way as OleDB and also
                                // forward InValues and InLookUp.
                                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.ESE.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                AssignSearchProperty(property, value, append.Operator, append.InValues, append.InLookUp);
                                            }
                                        }
                                    }
                                }
                            }
                            if (linkedList.Configuration.Base.Domains.OData.QueryExtensions.Where != null)
                            {
                                // OData appends resolve their values identically, but only the
                                // operator is forwarded.
                                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.OData.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                // Unlike OleDB and ESE, no InValues or InLookUp are
                                                // passed for OData.
                                                AssignSearchProperty(property, value, append.Operator);
                                            }
                                        }
                                    }
                                }
                            }
                            if (linkedList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where != null)
                            {
                                foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            // ESERepository looks up the main entity's property by
                                            // Name in Properties rather than through
                                            // FindBusinessEntityProperty.
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.Properties.Find(p => p.Name == propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        // This line has no null check, so the target property must
                                        // exist in the search entity. Value and SearchOperator are
                                        // set directly rather than through AssignSearchProperty,
                                        // and each is set after its own Find.
                                        listSBE.Data.Properties.Find(p => p.Name == append.PropertyName).Value = value;
                                        listSBE.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                                    }
                                }
                            }
                        }
                        // The list's own Domains appends follow the base ones. For ESERepository,
                        // the later direct assignment replaces any value and operator the base
                        // section set on the same property.
                        if (linkedList.Configuration.Domains != null)
                        {
                            // A QueryExtensions with no Where section adds no conditions.
                            if (linkedList.Configuration.Domains.OleDB.QueryExtensions?.Where != null)
                            {
                                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                AssignSearchProperty(property, value, append.Operator, append.InValues, append.InLookUp);
                                            }
                                        }
                                    }
                                }
                            }
                            // Here a missing QueryExtensions is tolerated for each domain, but the
                            // OleDB, ESE and OData objects themselves are still dereferenced, so
                            // they must be present.
                            if (linkedList.Configuration.Domains.ESE.QueryExtensions?.Where != null)
                            {
                                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.ESE.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                // As in the base ESE section, InValues and InLookUp
                                                // go along with the operator.
                                                AssignSearchProperty(property, value, append.Operator, append.InValues, append.InLookUp);
                                            }
                                        }
                                    }
                                }
                            }
                            // OData again forwards only the operator, matching the base OData
                            // section.
                            if (linkedList.Configuration.Domains.OData.QueryExtensions?.Where != null)
                            {
                                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.OData.QueryExtensions.Where.Appends)
                                {
                                    {
                                        object value = append.PropertyValue;
                                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                        {
                                            string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                            value = businessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName).Value;
                                        }
                                        if (append.PropertyValue.StartsWith("SilverSession."))
                                        {
                                            string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                            value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                        }
                                        BusinessEntityProperty property = listSBE.Data.FindBusinessEntityProperty(append.PropertyName);
                                        if (property != null)
                                        {
                                            {
                                                AssignSearchProperty(property, value, append.Operator);
                                            }
                                        }
                                    }
                                }
                            }
                            // ESERepository is the only domain in this section that is checked for
                            // null itself, so it may be absent from the list's own configuration.
                            if (linkedList.Configuration.Domains.ESERepository != null)
                            {
                                if (linkedList.Configuration.Domains.ESERepository.QueryExtensions?.Where != null)
                                {
                                    foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.ESERepository.QueryExtensions.Where.Appends)
                                    {
                                        {
                                            object value = append.PropertyValue;
                                            if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                            {
                                                string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                // Here the main entity's property is read through
                                                // Data.Property, whereas the base ESERepository
                                                // section used Properties.Find by Name.
                                                value = businessEntities.Find(p => p.BehaviourIsMain).Data.Property(propertyName).Value;
                                            }
                                            if (append.PropertyValue.StartsWith("SilverSession."))
                                            {
                                                string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                                value = securityProperties.Find((BusinessEntityProperty p) => p.Mapping.PropertyName == propertyName).Value;
                                            }
                                            // As in the base section, the property must exist, and
                                            // both Value and SearchOperator are assigned directly.
                                            listSBE.Data.Properties.Find(p => p.Name == append.PropertyName).Value = value;
                                            listSBE.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                                        }
                                    }
                                }
                            }
                        }
                        // Runs the list query with the filled search entity. Every list receives 0
                        // as the third argument and retrievePer as the fourth.
                        linkedList.GetEntities(listSBE, businessObjects, 0, retrievePer);
                        // The debug message is sent after GetEntities, so it reports whatever
                        // linkedList.Base.SqlStatement holds after that call, labelled with the
                        // list's UiName.
                        addDebugMessage(linkedList.Base.SqlStatement, "Bind MainEntity LinkedList [" + linkedList.Configuration.UiName + "]");
                    }
                }
            }
        }
    }
}
