/*
 * Composes a business entity out of one or more configured base entities and exposes their
 * promoted properties as one ordered list. Assigning Configuration builds those properties, the
 * runtime methods and the searches, and it needs the base entities to exist already, as the
 * constructor arranges. Fetch retrieves base entity data through business objects according to the
 * composition and copies it into the promoted properties. It then resolves lookups, checks
 * permission, applies source settings, prepares runtime flags, methods and searches, and runs
 * retrieve triggers. Problems are collected in Errors rather than thrown, and Permission treats
 * any collected error as a denial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Net.Mail;

using Silver.Core;
using Silver.Core.SqlAccess;
using Silver.Security;
using Silver.Cache;
using Silver.Rules;
using Silver.Rules.Interfaces;
using Silver.Configuration;
using Silver.BusinessEntities.Interfaces;
using Silver.Security.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace Silver.BusinessEntities
{
    [Serializable]
    public partial class BusinessEntity : IBusinessEntity, IRuleBusinessEntity
    {
        private XmlDocument     settingsDocument;

        /// <summary>
        /// Promoted properties built by the Configuration setter and sorted by ordinal position;
        /// views such as UiProperties and ListFields filter this list afresh on each read.
        /// </summary>
        private BusinessEntityProperties    properties;
        /// <summary>
        /// Created empty by the constructor and exposed only read-only through SystemProperties.
        /// </summary>
        private BusinessEntityProperties    systemProperties;
        /// <summary>
        /// Handed to business objects and lookup data objects during Fetch and Permission; it stays
        /// null until SessionSecurityProperties is assigned.
        /// </summary>
        private BusinessEntityProperties    sessionSecurityProperties;

        /// <summary>
        /// Collects problems from every step instead of throwing. Permission reads its count, so an
        /// entry left by an earlier step turns later permission checks into denials.
        /// </summary>
        private Silver.Core.Errors          errors;

        /// <summary>
        /// Base entities in mapping order; the Configuration setter and Fetch find them by
        /// configuration name, and several steps rely on one being flagged as main.
        /// </summary>
        private BaseEntities                baseEntities;

        /// <summary>
        /// Rebuilt from configuration each time Configuration is assigned; Fetch evaluates their
        /// parameters and prevalidations.
        /// </summary>
        private BusinessEntityRuntimeMethods            methods;
        private BusinessEntityRuntimeSearches           searches;

        /// <summary>
        /// Result of the last security check in Fetch; a denied fetch also clears every promoted
        /// value.
        /// </summary>
        private bool                        accessDenied = false;
        /// <summary>
        /// Retrieve triggers in Fetch report here instead of into errors when a recipient or
        /// extended method asks for user feedback.
        /// </summary>
        private Silver.Core.Errors          triggerErrors = new Silver.Core.Errors();
        private Silver.Core.Errors          triggerNotifications = new Silver.Core.Errors();
        private Silver.Core.Errors          securityMessages = new Silver.Core.Errors();
        private Silver.Core.Errors          notifications = new Silver.Core.Errors();

        private SilverSolutionConfiguration solutionConfiguration;

        /// <summary>
        /// Not carried by binary serialization, so after deserialization Configuration returns null
        /// until it is assigned again.
        /// </summary>
        [NonSerialized]
        private BusinessEntityConfiguration businessEntityConfiguration;

        /// <summary>
        /// Starts as None so that Fetch can choose AddNew for an empty key and Edit otherwise;
        /// PrepareFetch or EditMode can set it beforehand.
        /// </summary>
        private EditModes                   editMode  = EditModes.None;

        /// <summary>
        /// The global cache is exposed and replaceable; the per-entity cache is cleared at the
        /// start of Fetch and PrepareFetch, so results cached during one fetch are not reused by
        /// the next.
        /// </summary>
        private SilverBasementCallCache     globalBasementCallCache = new SilverBasementCallCache();
        private SilverBasementCallCache     entityBasementCallCache = new SilverBasementCallCache();
        /// <summary>
        /// Null until assigned or until Fetch creates one on its non-denied path; lookups made
        /// before that point receive null.
        /// </summary>
        private SilverDataObjectCacheController dataObjectCacheController = null;
        private IUserAccessTokenProvider    userAccessTokenProvider = null;
        private ISilverUserSessionProxy     userSessionProxy = null;
        private IWebClientExceptionHandler  webClientExceptionHandler = null;
        /// <summary>
        /// Handed to each BusinessEntitySecurity that Permission creates.
        /// </summary>
        private PrivilegedActions           privilegedActions = new PrivilegedActions();

        /// <summary>
        /// Passed to each business object Retrieve in Fetch; when true, Fetch skips its separate
        /// lookup pass over ListFields.
        /// </summary>
        private bool                        includeAllLookUpValues = false;

        /// <summary>
        /// Creates empty collections only; properties, methods and searches stay empty until
        /// Configuration is assigned.
        /// </summary>
        public BusinessEntity()
        {
            properties = new BusinessEntityProperties();
            systemProperties = new BusinessEntityProperties();
            errors = new Silver.Core.Errors();
            securityMessages = new Silver.Core.Errors();
            baseEntities = new BaseEntities();
        }

        public BusinessEntity(BusinessEntityConfiguration businessEntityConfig, bool addNew)
        : this() {
                                
        }

        /// <summary>
        /// A null key skips the fetch entirely. An empty key fetches in AddNew mode. One base
        /// entity per mapping is made before Configuration is set.
        /// </summary>
        public BusinessEntity(string primaryKeyValue, BusinessEntityConfiguration businessEntityConfig, SilverBusinessObjects businessObjects)
        : this(businessEntityConfig, false) {

            // The Configuration setter looks up each mapping's base entity by name and uses the
            // result without a null check, so these must exist before the assignment below.
            foreach (BaseEntityConfigurationMapping mapping in businessEntityConfig.BaseEntityMappings)
                baseEntities.Add(new BaseEntity(mapping));
            // Assignment promotes the base properties and builds runtime methods and searches,
            // which Fetch and PreValidateMethods then use.
            Configuration = businessEntityConfig;

            if (primaryKeyValue != null) {
                Fetch(primaryKeyValue, businessObjects, null, false, false);
            }

            // Runs on the current values even when no fetch took place; on Fetch's non-denied path
            // it runs again at the end.
            PreValidateMethods();
        }
        
        /// <summary>
        /// Finds the configured method and its runtime copy by name, evaluates every parameter's
        /// new value, then writes those values into the targeted properties with conversion by data
        /// type. Problems go to Errors; an exception anywhere is recorded and the method returns
        /// false.
        /// </summary>
        public bool ExecuteMethod(string methodName) {
            bool success = false;

            try {
                // Both lookups compare names exactly, with case.
                BusinessEntityMethod method = Configuration.Methods.Find(p => p.Name == methodName);
                BusinessEntityRuntimeMethod runtimeMethod = Methods.Find(p => p.Configuration.Name == methodName);

                if (method != null) {
                    // One context is shared; each parameter gets its own evaluator, so errors from
                    // one parameter do not block the next.
                    ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);
                    ValueEvaluator valueEvaluator = null;

                    foreach (BusinessEntityRuntimeMethodParameter runtimeParameter in runtimeMethod.Parameters) {
                        valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.RuntimeMethodParameter: ");
                        object evaluatedValue = null;

                        // The chain stops at the first evaluator that recognises the expression: a
                        // basement call object, a basement expression, another business entity
                        // property, then a security property.
                        if (valueEvaluator.EvaluateBasementCall(runtimeParameter.Configuration.NewPropertyValueBasementCall, runtimeParameter.Configuration.Domain, runtimeParameter.Configuration.Identifier) ||
                            valueEvaluator.EvaluateBasementCall(runtimeParameter.Configuration.NewPropertyValue, runtimeParameter.Configuration.Domain, runtimeParameter.Configuration.Identifier) ||
                            valueEvaluator.EvaluateBusinessEntityProperty(runtimeParameter.Configuration.NewPropertyValue) ||
                            valueEvaluator.EvaluateSecurityProperty(runtimeParameter.Configuration.NewPropertyValue)) {

                            evaluatedValue = valueEvaluator.Value;

                        } else {
                            // Nothing recognised the text, so it is used as a literal value.
                            evaluatedValue = runtimeParameter.Configuration.NewPropertyValue;
                        }

                        // On evaluation errors the parameter keeps its previous value, which at
                        // first is the raw configured text copied by the Configuration setter.
                        if (valueEvaluator.Errors.Count == 0) {
                            runtimeParameter.NewPropertyValue = evaluatedValue; 
                        } else {
                            errors.AddRange(valueEvaluator.Errors);
                        }
                    }

                    // Writing happens in a second pass, so every parameter was evaluated against
                    // the property values as they stood before this method changed any of them.
                    foreach (BusinessEntityRuntimeMethodParameter runtimeParameter in runtimeMethod.Parameters) {
                        // Targets must be qualified as base entity and property; for example
                        // "Order.Status" splits into "Order" and "Status", and segments after a
                        // second dot are ignored.
                        if (runtimeParameter.Configuration.PropertyName.Contains(".")) {
                            string[] split = runtimeParameter.Configuration.PropertyName.Split('.');
                            string baseEntityName = split[0].Trim();
                            string baseEntityPropertyName = split[1].Trim();
                            // Two base entities may share a property name, so candidates are
                            // matched on the base property name first and then narrowed to the
                            // named base entity.
                            List<BusinessEntityProperty> targetBepList = Properties.FindAll(p => p.Base.Mapping.BaseEntityPropertyName == baseEntityPropertyName);
                            BusinessEntityProperty targetBep = targetBepList.Find(p => p.Mapping.Base.BaseEntityName == baseEntityName);

                            if (targetBep != null) {
                                if (runtimeParameter.NewPropertyValue != null) {
                                    // Conversion follows the base mapping's data type string,
                                    // which must match these lower-case names exactly; any other
                                    // type is stored as text.
                                    switch (targetBep.Mapping.Base.DataType) {
                                        case "int":
                                            {
                                                int parsedValue = 0;

                                                // A non-numeric value such as "abc" leaves the
                                                // property unchanged without an error, while "12"
                                                // stores 12.
                                                if (int.TryParse(runtimeParameter.NewPropertyValue.ToString(), out parsedValue)) {
                                                    targetBep.Value = parsedValue;
                                                }
                                            }
                                            break;
                                        case "boolean":
                                            {
                                                // Only "true" in any letter case gives true; "1" or
                                                // "yes" store false.
                                                targetBep.Value = runtimeParameter.NewPropertyValue.ToString().ToLower() == "true";
                                            }
                                            break;
                                        case "guid":
                                            {   
                                                try {
                                                    // The Guid constructor throws on a malformed value;
                                                    // the error is recorded and the remaining parameters
                                                    // are still processed.
                                                    Guid parsedValue = new Guid(runtimeParameter.NewPropertyValue.ToString());
                                                    targetBep.Value = parsedValue;
                                                } catch (Exception e) {
                                                    errors.Add(new Silver.Core.Error("Unable to parse [" + runtimeParameter.NewPropertyValue.ToString() + "] to Guid: " + e.Message));
                                                }
                                            }
                                            break;
                                        case "datetime":
                                        case "date":
                                        case "time":
                                            {
                                                DateTime parsedValue;

                                                // Parsing uses the current culture; a value that
                                                // does not parse leaves the property unchanged
                                                // without an error.
                                                if (DateTime.TryParse(runtimeParameter.NewPropertyValue.ToString(), out parsedValue)) {
                                                    targetBep.Value = parsedValue;
                                                }
                                            }
                                            break;
                                        case "string":
                                            targetBep.Value = runtimeParameter.NewPropertyValue.ToString();
                                            break;
                                        default:
                                            targetBep.Value = runtimeParameter.NewPropertyValue.ToString();
                                            break;
                                    }
                                } else {
                                    // A null new value clears the property whatever its data type.
                                    targetBep.Value = runtimeParameter.NewPropertyValue;
                                }
                            } else {
                                errors.Add(new Silver.Core.Error("Targeted property [" + runtimeParameter.Configuration.PropertyName + "] not found"));
                            }
                        } else {
                            errors.Add(new Silver.Core.Error("FullyQualifiedPropertyName expected [" + runtimeParameter.Configuration.PropertyName + "]"));
                        }
                    }

                    success = true;

                } else {
                    errors.Add(new Silver.Core.Error("Method [" + methodName + "] not found in BusinessEntity [" + Configuration.Name + "]"));
                }

            } catch (Exception e) {
                errors.Add(new Silver.Core.Error(e.Message));
            }

            return success;
        }

        /// <summary>
        /// Recomputes the GUI prevalidation of each runtime method from the values
        /// PrepareRuntimeMethods placed in the validation parameters. A validation passes when any
        /// one of its parameters matches. The method's PreValidationResult stays true only when
        /// every validation passes, and passing validations can hide or disable its button. Methods
        /// with another prevalidation type are left as they are.
        /// </summary>
        public void PreValidateMethods() {
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);
            ValueEvaluator valueEvaluator = null;

            foreach (BusinessEntityRuntimeMethod method in Methods) {
                if (method.Configuration.PreValidation.Type == "GUI") {
                    // Cleared first so that repeated runs do not pile up messages.
                    method.Errors.Clear();

                    foreach (BusinessEntityRuntimeValidation validation in method.PreValidation.Validations) {
                        // Starts failed with no message; a single matching parameter below is
                        // enough to pass.
                        validation.PreValidationResult = false;
                        validation.ErrorMessage = "";

                        foreach (BusinessEntityRuntimeValidationParameter parameter in validation.Parameters) {

                            valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.ValidationParameter.Name: ");

                            // Unlike method parameters, security properties are not tried here; an
                            // unrecognised name falls through to the literal comparison below.
                            if (valueEvaluator.EvaluateBasementCall(parameter.Configuration.NameBasementCall, parameter.Configuration.Domain, parameter.Configuration.Identifier) ||
                            valueEvaluator.EvaluateBasementCall(parameter.Configuration.Name, parameter.Configuration.Domain, parameter.Configuration.Identifier) ||
                            valueEvaluator.EvaluateBusinessEntityProperty(parameter.Configuration.Name)) {

                                if (valueEvaluator.Errors.Count == 0) {
                                    // Comparison is on lower-cased text, so an evaluated "Closed"
                                    // matches a configured "closed"; a mismatch does not reset a
                                    // result already set by an earlier parameter.
                                    if (valueEvaluator.ValueToString.ToLower() == parameter.Value.ToString().ToLower())
                                        validation.PreValidationResult = true;

                                } else {
                                    // The first evaluator error becomes the validation's message,
                                    // and every error is also listed on the method.
                                    foreach (Error error in valueEvaluator.Errors) {
                                        if (validation.ErrorMessage == "")
                                            validation.ErrorMessage = error.Message;

                                        method.Errors.Add(error);
                                    }
                                }
                                                                
                            } else {
                                // Not an evaluable expression: compare the configured name literally.
                                if (parameter.Configuration.Name.ToLower() == parameter.Value.ToString().ToLower())
                                    validation.PreValidationResult = true;
                            }
                        }

                        // The configured message is attached only to a validation that passed and
                        // has no evaluator message, so it describes the condition that was met.
                        if (validation.PreValidationResult && validation.Configuration.ErrorMessage != "" && validation.ErrorMessage == "")
                            validation.ErrorMessage = validation.Configuration.ErrorMessage;

                    }

                    // Start from passing and visible, then let each validation narrow the outcome.
                    method.PreValidationResult = true;
                    method.GuiButtonStateHide = false;
                    method.GuiButtonStateDisabled = false;

                    foreach (BusinessEntityRuntimeValidation validation in method.PreValidation.Validations) {
                        // Each validation with a non-blank message contributes it to the method's
                        // errors.
                        if (validation.ErrorMessage.Trim() != "")
                            method.Errors.Add(new Silver.Core.Error(validation.ErrorMessage));

                        // One failed validation is enough to fail the method.
                        if (!validation.PreValidationResult)
                            method.PreValidationResult = false;

                        // Button states come from passing validations. With two validations, one
                        // passing with Hide and one failing, the method fails prevalidation and
                        // its button is hidden.
                        if (validation.PreValidationResult && validation.Configuration.ButtonState == "Hide")
                            method.GuiButtonStateHide = true;

                        if (validation.PreValidationResult && validation.Configuration.ButtonState == "Disable")
                            method.GuiButtonStateDisabled = true;


                    }
                }
            }
        }

        /// <summary>
        /// Decides one permission type. The security quick scan can settle the answer directly;
        /// only a Filtered result leads to checking each security filter against this entity's
        /// property values and, where needed, the security exceptions. Whatever the outcome, any
        /// entry in the entity's errors at the end turns it into a denial.
        /// </summary>
        protected bool Permission(string permissionType) {

            // The security object evaluates the rules for this entity and permission type; its
            // quick scan result decides whether filters need checking.
            BusinessEntitySecurity security = new BusinessEntitySecurity(this, permissionType);
            // The entity's privileged actions are shared with the security evaluation.
            security.PrivilegedActions = privilegedActions;

            // Do security quickscan
            PreCheckResults securityQuickScanResults = security.Evaluate();
            // Security errors join the entity's errors, where they will force a denial at the end.
            foreach (Silver.Core.Error error in security.Errors)
                errors.Add(error);

            if (securityQuickScanResults == PreCheckResults.Filtered) {

                // filtersResults is blocked by a failing filter that overrules exceptions;
                // exceptionsNotBlocked is blocked by a failing filter that does not;
                // exceptionsResult opens only when a security exception matches.
                PreCheckResults filtersResults = PreCheckResults.Allowed;
                PreCheckResults exceptionsNotBlocked = PreCheckResults.Allowed;
                PreCheckResults exceptionsResult = PreCheckResults.Blocked;

                // One context is shared by all value evaluations in this check.
                ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);

                if (security.SecurityFilters.Count > 0) {

                    foreach (BusinessEntitySecurityFilter entitySecurityFilter in security.SecurityFilters) {

                        // The filter names its property as base entity and property, for example
                        // "Order.OwnerId", and needs the dot to supply both parts.
                        string[] secPropSplitArr = entitySecurityFilter.BusinessEntityProperty.Split('.');
                        string secPropFilterEntityName = secPropSplitArr[0].Trim();
                        string secPropFilterPropertyName = secPropSplitArr[1].Trim();
                        BusinessEntityProperty securityFilterProperty = FindBusinessEntityProperty(secPropFilterEntityName, secPropFilterPropertyName);

                        if (securityFilterProperty != null) {

                            // Values the filter property is compared against, gathered from a
                            // lookup or from the configured filter values.
                            List<object> checkValues = new List<object>();

                            // For IN with a lookup configuration, the allowed values are the first
                            // column of a single-table lookup result; a failed lookup or any other
                            // table count leaves the list empty, which then matches nothing.
                            if (entitySecurityFilter.Operator.ToUpper() == "IN" && entitySecurityFilter.InLookUpConfiguration != null) {

                                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(sessionSecurityProperties, dataObjectCacheController, userAccessTokenProvider, webClientExceptionHandler);
                                DataSet rulesCheckValueSet = lookUpDataObject.RetrieveDataSet(entitySecurityFilter.InLookUpConfiguration, true);

                                if (lookUpDataObject.Errors.Count == 0 && rulesCheckValueSet != null && rulesCheckValueSet.Tables.Count == 1) {
                                    foreach (DataRow dr in rulesCheckValueSet.Tables[0].Rows) {
                                        checkValues.Add(dr[0]);
                                    }
                                }

                            } else {
                                // Otherwise each configured value is evaluated as a security
                                // property, a constant typed after the filter property, or a
                                // remainder expression; values none of them recognise are left
                                // out.
                                foreach (BusinessEntitySecurityFilterValue filterValue in entitySecurityFilter.FilterValues) {

                                    ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.Permission(" + permissionType + "): ");

                                    if (valueEvaluator.EvaluateSecurityProperty(filterValue.Value) || 
                                        valueEvaluator.EvaluateConstant(filterValue.Value, securityFilterProperty) ||
                                        valueEvaluator.EvaluateRemainder(filterValue.Value, securityFilterProperty)) {

                                        if (valueEvaluator.Errors.Count == 0) {
                                            checkValues.Add(valueEvaluator.Value);
                                            
                                        } else {
                                            errors.AddRange(valueEvaluator.Errors);
                                        }
                                    }
                                }
                            }

                            bool matchFound = false;

                            // A null property value fails the filter whatever the operator: an
                            // overruling filter blocks outright, and any other defers the decision
                            // to the exceptions.
                            if (securityFilterProperty.Value == null) {
                                if (entitySecurityFilter.OverruleExceptions)
                                    filtersResults = PreCheckResults.Blocked;

                                else
                                    exceptionsNotBlocked = PreCheckResults.Blocked;

                            } else {
                                // Every operator needs at least one value, except IN with a
                                // lookup, where an empty lookup result just means no match.
                                if (checkValues.Count > 0 || (entitySecurityFilter.Operator.ToUpper() == "IN" && entitySecurityFilter.InLookUpConfiguration != null)) {
                                    switch (entitySecurityFilter.Operator.ToUpper()) {
                                        case "IN":
                                            // (fvalue1 operator value1) OR (fvalue2 operator value2)
                                            foreach (object checkValue in checkValues) {
                                                // Matching relies on the property's CompareTo
                                                // returning 0 for equal values.
                                                if (securityFilterProperty.CompareTo(checkValue) == 0) {
                                                    matchFound = true;
                                                    break;
                                                }
                                            }
                                            break;

                                        case "BETWEEN":
                                            if (checkValues.Count == 2) {
                                                // Both ends are inclusive: for the range 10 to 20,
                                                // the values 10 and 20 match and 21 does not.
                                                matchFound = securityFilterProperty.CompareTo(checkValues[0]) >= 0 && !(securityFilterProperty.CompareTo(checkValues[1]) > 0);
                                            } else {
                                                // With other than two values the filter also fails,
                                                // because matchFound stays false, and the recorded
                                                // error forces a denial at the end.
                                                errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + entitySecurityFilter.Name + "]: Expected two values"));
                                            }
                                            break;

                                        case "NOTBETWEEN":
                                            if (checkValues.Count == 2) {
                                                // The exact negation of BETWEEN: for 10 to 20, the
                                                // values 9 and 21 match and 10 does not.
                                                matchFound = !(securityFilterProperty.CompareTo(checkValues[0]) >= 0 && !(securityFilterProperty.CompareTo(checkValues[1]) > 0));
                                            } else {
                                                errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + entitySecurityFilter.Name + "]: Expected two values"));
                                            }
                                            break;

                                        case "CONTAINS":
                                            // The three text operators compare string forms
                                            // without regard to case and use only the first value.
                                            matchFound = securityFilterProperty.ValueToString.IndexOf(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase) >= 0;
                                            break;

                                        case "STARTSWITH":
                                            matchFound = securityFilterProperty.ValueToString.StartsWith(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase);
                                            break;

                                        case "ENDSWITH":
                                            matchFound = securityFilterProperty.ValueToString.EndsWith(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase);
                                            break;

                                        case "EQ":
                                            // The comparison operators use only the first value;
                                            // any further values are ignored.
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) == 0;
                                            break;

                                        case "NE":
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) != 0;
                                            break;

                                        case "GT":
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) > 0;
                                            break;

                                        case "GE":
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) >= 0;
                                            break;

                                        case "LT":
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) < 0;
                                            break;

                                        case "LE":
                                            matchFound = securityFilterProperty.CompareTo(checkValues[0]) <= 0;
                                            break;

                                        default:
                                            // An unknown operator leaves matchFound false, so the
                                            // filter counts as failed.
                                            break;
                                    }

                                    // A failed filter either blocks outright or only closes the
                                    // default path, depending on OverruleExceptions.
                                    if (!matchFound) {

                                        if (entitySecurityFilter.OverruleExceptions)
                                            filtersResults = PreCheckResults.Blocked;
                                        else
                                            exceptionsNotBlocked = PreCheckResults.Blocked;
                                    }

                                } else {
                                    errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + entitySecurityFilter.Name + "]: One or more values expected"));
                                }
                            }

                        } else {
                            // A filter naming a property the entity lacks stops the filter scan;
                            // the error recorded here denies permission at the end.
                            errors.Add(new Silver.Core.Error("Filter Property [" + entitySecurityFilter.BusinessEntityProperty + "] is not part of Entity"));
                            break;
                        }

                        // No later filter can undo an overruling block, so the scan stops; any
                        // security message also ends it.
                        if (filtersResults == PreCheckResults.Blocked || securityMessages.Count > 0)
                            break;
                    }

                } else {
                    // No filters retrieved? Assume some error, return deny in that case.

                    filtersResults = PreCheckResults.Blocked;
                }

                // Exceptions are consulted only when no overruling filter blocked, at least one
                // other filter failed, and there are no security messages.
                if (filtersResults == PreCheckResults.Allowed && exceptionsNotBlocked != PreCheckResults.Allowed && securityMessages.Count == 0) {
                    foreach (BusinessEntitySecurityException securityException in security.SecurityExceptions) {

                        // Make sure the property exists

                        string[] secPropSplitArr = securityException.BusinessEntityProperty.Split('.');
                        string secPropFilterEntityName = secPropSplitArr[0].Trim();
                        string secPropFilterPropertyName = secPropSplitArr[1].Trim();
                        BusinessEntityProperty securityExceptionProperty = FindBusinessEntityProperty(secPropFilterEntityName, secPropFilterPropertyName);

                        if (securityExceptionProperty != null) {

                            List<object> checkValues = new List<object>();

                            // Values for exceptions are gathered exactly as for filters.
                            if (securityException.Operator.ToUpper() == "IN" && securityException.InLookUpConfiguration != null) {

                                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(sessionSecurityProperties, dataObjectCacheController, userAccessTokenProvider, webClientExceptionHandler);
                                DataSet rulesCheckValueSet = lookUpDataObject.RetrieveDataSet(securityException.InLookUpConfiguration, true);

                                if (lookUpDataObject.Errors.Count == 0 && rulesCheckValueSet != null && rulesCheckValueSet.Tables.Count == 1) {
                                    foreach (DataRow dr in rulesCheckValueSet.Tables[0].Rows) {
                                        checkValues.Add(dr[0]);
                                    }
                                }

                            } else {

                                foreach (BusinessEntitySecurityExceptionValue exceptionValue in securityException.ExceptionValues) {

                                    ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.Permission(" + permissionType + "): ");

                                    if (valueEvaluator.EvaluateSecurityProperty(exceptionValue.Value) ||
                                        valueEvaluator.EvaluateConstant(exceptionValue.Value, securityExceptionProperty) ||
                                        valueEvaluator.EvaluateRemainder(exceptionValue.Value, securityExceptionProperty)) {
                                        // At this point, the exception may not have been checked on the exception value. 
                                        // For example if the FilterValue is a security property, like UserId in UserProfileAccess, where you only see modules you're the owner of

                                        if (valueEvaluator.Errors.Count == 0) {
                                            checkValues.Add(valueEvaluator.Value);

                                        } else {
                                            errors.AddRange(valueEvaluator.Errors);
                                        }
                                    }
                                }
                            }

                            bool matchFound = false;

                            // To get here exceptionsNotBlocked was already blocked, so a null
                            // property simply means this exception cannot grant access.
                            if (securityExceptionProperty.Value == null)
                                exceptionsNotBlocked = PreCheckResults.Blocked;

                            else {
                                if (checkValues.Count > 0 || (securityException.Operator.ToUpper() == "IN" && securityException.InLookUpConfiguration != null)) {
                                    switch (securityException.Operator.ToUpper()) {
                                        case "IN":
                                            foreach (object checkValue in checkValues) {
                                                if (securityExceptionProperty.CompareTo(checkValue) == 0) {
                                                    matchFound = true;
                                                    break;
                                                }
                                            }
                                            break;

                                        case "BETWEEN":
                                            if (checkValues.Count == 2) {
                                                // Exception ranges are inclusive at both ends, as
                                                // for filters.
                                                matchFound = securityExceptionProperty.CompareTo(checkValues[0]) >= 0 && !(securityExceptionProperty.CompareTo(checkValues[1]) > 0);
                                            } else {
                                                errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected two values"));
                                            }
                                            break;

                                        case "NOTBETWEEN":
                                            if (checkValues.Count == 2) {
                                                matchFound = !(securityExceptionProperty.CompareTo(checkValues[0]) >= 0 && !(securityExceptionProperty.CompareTo(checkValues[1]) > 0));
                                            } else {
                                                errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected two values"));
                                            }
                                            break;

                                        case "CONTAINS":
                                            matchFound = securityExceptionProperty.ValueToString.IndexOf(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase) >= 0;
                                            break;

                                        case "STARTSWITH":
                                            matchFound = securityExceptionProperty.ValueToString.StartsWith(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase);
                                            break;

                                        case "ENDSWITH":
                                            matchFound = securityExceptionProperty.ValueToString.EndsWith(checkValues[0].ToString(), StringComparison.InvariantCultureIgnoreCase);
                                            break;

                                        case "EQ":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) == 0;
                                            break;

                                        case "NE":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) != 0;
                                            break;

                                        case "GT":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) > 0;
                                            break;

                                        case "GE":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) >= 0;
                                            break;

                                        case "LT":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) < 0;
                                            break;

                                        case "LE":
                                            matchFound = securityExceptionProperty.CompareTo(checkValues[0]) <= 0;
                                            break;

                                        default:
                                            break;
                                    }

                                    // Exceptions combine with OR: one matching exception grants
                                    // access.
                                    if (matchFound) {
                                        exceptionsResult = PreCheckResults.Allowed;
                                    }

                                } else {
                                    errors.Add(new Silver.Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: One or more values expected"));
                                }
                            }

                        } else {
                            errors.Add(new Silver.Core.Error("Exception Property [" + securityException.BusinessEntityProperty + "] is not part of Entity"));
                            break;
                        }

                        // The first matching exception ends the scan.
                        if (exceptionsResult == PreCheckResults.Allowed || securityMessages.Count > 0)
                            break;
                    }

 
                }

                // Worked example: an overruling filter passes, a non-overruling one fails and one
                // exception matches, giving Allowed if no errors were recorded; without the
                // matching exception the result is Blocked.
                if (filtersResults == PreCheckResults.Allowed && 
                    (exceptionsNotBlocked == PreCheckResults.Allowed || exceptionsResult == PreCheckResults.Allowed)) {
                    securityQuickScanResults = PreCheckResults.Allowed;
                } else {
                    securityQuickScanResults = PreCheckResults.Blocked;
                }
            }


            // This checks the entity's whole errors collection, including entries left by earlier
            // steps such as a failed lookup, not only those from this call.
            if (errors.Count > 0)
                securityQuickScanResults = PreCheckResults.Blocked;

            return securityQuickScanResults == PreCheckResults.Allowed;

        }

        /// <summary>
        /// Each of these wrappers only names the permission type that Permission evaluates.
        /// </summary>
        public bool CreatePermission() {
            return Permission("Create");
        }

        public bool RetrievePermission() {
            return Permission("Retrieve");
        }

        public bool UpdatePermission() {
            return Permission("Update");
        }

        public bool DeletePermission() {
            return Permission("Delete");
        }

        public bool CreateReplyPermission() {
            return Permission("CreateReply");
        }

        public bool RetrieveReplyPermission() {
            return Permission("RetrieveReply");
        }

        public bool DeleteReplyPermission() {
            return Permission("DeleteReply");
        }

        public bool UpdateReplyPermission() {
            return Permission("UpdateReply");
        }

        public void HydrateFromDatarow(DataRow dr, SilverBusinessObjects businessObjects) {
        }

        /// <summary>
        /// Sets up state for a later fetch without retrieving anything. It optionally fixes the
        /// edit mode, clears the per-entity basement call cache and, outside AddNew, applies
        /// signature search settings to a search entity built from the main base entity.
        /// </summary>
        public void PrepareFetch(EditModes editMode) {

            // None leaves the current mode in place, so Fetch can still choose the mode itself.
            if (editMode != EditModes.None)
                this.editMode = editMode;

            entityBasementCallCache.Clear();

            // Requires a base entity flagged as main; Find returns null otherwise.
            BaseEntity searchEntity = new BaseEntity(BaseEntities.Find(p => p.BehaviourIsMain).Configuration);
            if (EditMode != EditModes.AddNew)
                EnforceSearchSettings(searchEntity, false);
        }

        /// <summary>
        /// Loads the entity for a primary key value. Data is retrieved through the business objects
        /// according to the composition, copied into the promoted properties, and list lookups are
        /// resolved. A security check follows; when it denies, values are cleared and the remaining
        /// steps are skipped. Otherwise lookups, source settings, navigation URLs, runtime flags,
        /// methods and searches are prepared, and retrieve triggers can send mail or run extended
        /// methods.
        /// </summary>
        public virtual void Fetch(string primaryKeyValue, SilverBusinessObjects businessObjects, BusinessEntityProperties parameters, bool ignoreSecurity, bool ignoreTriggers) {
            if (editMode == EditModes.None) {
                // An empty key means a new record, so "" gives AddNew and "42" gives Edit; a mode
                // set beforehand is kept.
                editMode = (primaryKeyValue == "" ? EditModes.AddNew : EditModes.Edit);
            }

            // Cached basement call results from a previous fetch are dropped so that expressions
            // are evaluated against the new data.
            entityBasementCallCache.Clear();

            // Without business objects nothing is retrieved, but the copy, lookup, security and
            // settings steps still run on the current values.
            if (businessObjects != null) {
                
                // SingleEntity retrieves only the main base entity.
                if (Configuration.Composition == "SingleEntity") {
                    
                    // A fresh entity built from the main configuration serves as the search
                    // criteria.
                    BaseEntity searchEntity = new BaseEntity(BaseEntities.Find(p => p.BehaviourIsMain).Configuration);

                    // Create dummy object for business object to determine exact type of search. 
                    ISilverBusinessObject businessObject = GetBusinessObject(Configuration.BaseEntityMappings.Find(p => p.BehaviourIsMain).Name, Configuration.BaseEntityMappings.Find(p => p.BehaviourIsMain).BaseEntity.Domain, businessObjects);

                    // Create BaseEntity with only primary key filled for retrieval via business object
                    if (primaryKeyValue.Length > 0)
                        searchEntity.Properties.Find(p => p.Mapping.PrimaryKey).Value = primaryKeyValue;

                    // Signature values constrain the search only when an existing record is being
                    // edited.
                    if (EditMode != EditModes.AddNew)
                        EnforceSearchSettings(searchEntity, false);

                    BaseEntityProperties searchParameters = null;

                    // Parameters are unwrapped to their base properties because business objects
                    // work on base entities.
                    if (parameters != null) {
                        searchParameters = new BaseEntityProperties();
                        foreach (BusinessEntityProperty bep in parameters)
                            searchParameters.Add(bep.Base);
                    }

                    // Security properties are handed over before Retrieve is called.
                    businessObject.SecurityProperties = sessionSecurityProperties;

                    // The business object must return a BaseEntity for this cast.
                    BaseEntity bemd = (BaseEntity)businessObject.Retrieve(searchEntity, this, searchParameters, includeAllLookUpValues);

                    // Copy the retrieved values only to bemd
                    BaseEntities.Find(p => p.BehaviourIsMain).Properties = bemd.Properties;

                    // Business object errors are prefixed, copied and then cleared, so the same
                    // business object does not report them again on its next use.
                    foreach (Silver.Core.Error error in businessObject.Errors)
                        errors.Add(new Silver.Core.Error("BusinessObject [" + error.Message + "]"));

                    businessObject.Errors.Clear();

                }

                if (Configuration.Composition == "LinkedEntity") {
                }

                // SynchedEntity walks the base entities in mapping order: the main one is
                // retrieved by key, and each synced one is retrieved outside AddNew using keys
                // copied from values already retrieved.
                if (Configuration.Composition == "SynchedEntity") {
                    
                    // Any exception ends the whole synced retrieval with a single error.
                    try {
                        foreach (BaseEntity bemd in BaseEntities) {
                            BaseEntity searchEntity = new BaseEntity(bemd.Configuration);

                            ISilverBusinessObject businessObject = GetBusinessObject(bemd.Configuration.BaseEntity.Name, bemd.Configuration.BaseEntity.Domain, businessObjects);

                            // Create BaseEntity with only primary key filled for retrieval via business object

                            if (bemd.Configuration.BehaviourIsMain) {
                                // The main entity receives the key as given, including an empty
                                // one.
                                searchEntity.Properties.Find(p => p.Mapping.PrimaryKey).Value = primaryKeyValue;

                                if (EditMode != EditModes.AddNew)
                                    EnforceSearchSettings(searchEntity, false);

                                businessObject.SecurityProperties = sessionSecurityProperties;
                                BaseEntity bemInstance =(BaseEntity)businessObject.Retrieve(searchEntity, this, null, includeAllLookUpValues);

                                // Copy the retrieved values now right into the one BaseEntity as was used for the construction of the Business Entity
                                bemd.Properties = bemInstance.Properties;

                            }

                            // Synced retrieval reads values of the main base entity, so it relies
                            // on the main mapping coming before synced ones in BaseEntities.
                            if (bemd.Configuration.BehaviourIsSynced) {
                                if (EditMode != EditModes.AddNew) {
                                    // hasSignature records whether this base entity has a
                                    // signature source, which later rules out automatic creation.
                                    bool hasSignature = false;
                                    Silver.Configuration.AddNewModes addNewMode;
                                    BaseEntity retrievedBusinessEntity;

                                    foreach (BusinessEntityProperty bep in Properties) {
                                        // Only properties with an empty Type that belong to the
                                        // base entity being synced contribute search values.
                                        if (bep.Mapping.Type == "") {

                                            if (bep.Base.Mapping.BaseEntityName == bemd.Configuration.Name) {
                                                if (bep.Mapping.Source != null && bep.Mapping.Source.IsSignature)
                                                    hasSignature = true;

                                                // A foreign key segment copies the master value
                                                // named by SynchMasterPropertyName into the search
                                                // entity, reading it from the base entity's own
                                                // retrieved properties.
                                                if (bep.Mapping.IsForeignKeySegment) {
                                                    if (bep.Mapping.SynchMasterPropertyName.Trim().Length > 0) {
                                                        // Caller action. Copy master entity key
                                                        BusinessEntityProperty smBep = FindBusinessEntityProperty(bep.Mapping.SynchMasterPropertyName);
                                                        // A master name that resolves to nothing leaves that
                                                        // search value unset.
                                                        if (smBep != null)
                                                            searchEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bep.Base.Mapping.BaseEntityPropertyName).Value = BaseEntities.Find(p => p.Configuration.Name == smBep.Mapping.Base.BaseEntityName).Properties.Find(o => o.Name == smBep.Mapping.PropertyName).Value;

                                                    } else {
                                                        // A foreign key segment without a master name is
                                                        // recorded as an error, but the retrieval still goes
                                                        // ahead.
                                                        string message = "Property [" + bep.Name + "] is marked as ForeignKeySegment ";
                                                        message += "and therefore requires a value in attribute synchMasterPropertyName";
                                                        errors.Add(new Error(message));
                                                    }

                                                    // For a foreign key segment, a source such as
                                                    // "BaseEntity:Order.CustomerId" names base entity
                                                    // "Order" and property "CustomerId". That value goes
                                                    // into the search entity's property of the same
                                                    // name, and because it is written after the master
                                                    // copy it wins when both apply.
                                                    if (bep.Mapping.Source != null) {
                                                        if (bep.Mapping.Source.Identifier.StartsWith("BaseEntity:")) {
                                                            string fullyQualifiedName = bep.Mapping.Source.Identifier.Replace("BaseEntity:", "");

                                                            string baseEntityName = fullyQualifiedName.Substring(0, fullyQualifiedName.IndexOf("."));
                                                            string baseEntityPropertyName = fullyQualifiedName.Substring(fullyQualifiedName.IndexOf(".") + 1, fullyQualifiedName.Length - fullyQualifiedName.IndexOf(".") - 1);

                                                            searchEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == baseEntityPropertyName).Value = BaseEntities.Find(p => p.Configuration.Name == baseEntityName).Properties.Find(o => o.Mapping.BaseEntityPropertyName == baseEntityPropertyName).Value;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Signature values are applied on top of the copied keys.
                                    EnforceSearchSettings(searchEntity, false);

                                    businessObject.SecurityProperties = sessionSecurityProperties;
                                    // The AddNew mode comes from the mapping whose base entity
                                    // name matches the one being synced.
                                    addNewMode = Configuration.BaseEntityMappings.Find(p => p.BaseEntity.Name == bemd.Configuration.Name).AddNewMode;
                                    // Automatic creation is requested only in Edit mode with an
                                    // IfNotFound or IfNotFoundOrSignatureChange mapping.
                                    searchEntity.AutoCreate = (editMode == EditModes.Edit && (addNewMode == Silver.Configuration.AddNewModes.IfNotFound || addNewMode == Silver.Configuration.AddNewModes.IfNotFoundOrSignatureChange));

                                    retrievedBusinessEntity = (BaseEntity)businessObject.Retrieve(searchEntity, this, null, includeAllLookUpValues);

                                    // The returned entity's AutoCreate flag, together with no
                                    // business object errors, leads into the creation branch.
                                    if (retrievedBusinessEntity.AutoCreate && businessObject.Errors.Count == 0) {
                                        // A base entity with signature properties is not created
                                        // automatically; the mismatch is reported instead.
                                        if (hasSignature) {
                                            errors.Add(new Error("BusinessEntity.Fetch: " + string.Format("Signature mismatch in BaseEntity {0}", bemd.Configuration.Name)));

                                        } else {
                                            try {
                                                // The mode is switched to AddNew for this base
                                                // entity only, so that EnforceSettings applies its
                                                // OnAddNew sources. It is set back to Edit
                                                // afterwards, also when an exception occurs.
                                                searchEntity.AutoCreate = false;
                                                editMode = EditModes.AddNew;
                                                EnforceSettings(searchEntity.Configuration.Name, false, false);

                                                // Promoted values, including the defaults just
                                                // applied, fill only the search entity properties
                                                // that are still null, so the keys copied above are
                                                // kept.
                                                foreach (BusinessEntityProperty bep in Properties) {
                                                    if (bep.Mapping.Base.BaseEntityName == searchEntity.Configuration.Name) {
                                                        BaseEntityProperty property = searchEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bep.Mapping.PropertyName);
                                                        if (property != null && property.Value == null && bep.Value != null) {
                                                            property.Value = bep.Value;
                                                        }
                                                    }
                                                }

                                                // After a successful create the record is retrieved
                                                // again, so the stored values are used.
                                                bool created = businessObject.Create(searchEntity, this);

                                                editMode = EditModes.Edit;

                                                if (created) {
                                                    retrievedBusinessEntity = (BaseEntity)businessObject.Retrieve(searchEntity, this, null, includeAllLookUpValues);

                                                } else {
                                                    // A failed create is not reported, and the first
                                                    // retrieval's result is kept.
                                                    businessObject.Errors.Clear();
                                                }
                                            } catch (Exception) {
                                                // We're purposefully ignoring these errors as these do not need to be communicated up to the caller.
                                                // It may well be that the Create statement does something the retrieve cannot
                                                editMode = EditModes.Edit;
                                            }
                                        }
                                    }

                                    // The synced base entity takes the properties of whichever
                                    // retrieval ran last.
                                    bemd.Properties = retrievedBusinessEntity.Properties;
                                }
                            }

                            // Errors from each base entity's business object are copied and
                            // cleared on every iteration.
                            foreach (Silver.Core.Error error in businessObject.Errors)
                                errors.Add(new Silver.Core.Error("BusinessEntity.Fetch: " + error.Message));

                            businessObject.Errors.Clear();
                        }
                    } catch (Exception e) {
                        errors.Add(new Error("Fetch.SynchedEntity: " + e.Message));
                    }
                }
            }

            // Now, copy the derived BaseEntities to the master entity
            foreach (BaseEntity bemd in BaseEntities) {

                // Each base property is matched to the promoted property with the same base
                // property name and base entity name. Value, lookup values and label text are
                // copied, and Base is rebound to the retrieved object so that later reads through
                // Base see the new data.
                foreach (BaseEntityProperty bep in bemd.Properties) {
                    // A failure on one property leaves it as it was, and the copy continues with
                    // the next.
                    try {
                        List<BusinessEntityProperty> promotedPropertiesWithRetrievedProperty = Properties.FindAll(p => p.Mapping.Base.BaseEntityPropertyName == bep.Mapping.BaseEntityPropertyName);
                        if (promotedPropertiesWithRetrievedProperty.Count > 0) {
                            BusinessEntityProperty promotedPropertyWithRetrievedProperty = promotedPropertiesWithRetrievedProperty.Find(p => p.Mapping.Base.BaseEntityName == bep.Mapping.BaseEntityName);
                            if (promotedPropertyWithRetrievedProperty != null) {
                                promotedPropertyWithRetrievedProperty.Value = bep.Value;
                                promotedPropertyWithRetrievedProperty.LookUpValue = bep.LookUpValue;
                                promotedPropertyWithRetrievedProperty.LookUpCodeValue = bep.LookUpCodeValue;

                                // Promoted label text is filled from the base label only when
                                // empty, so a configured label wins.
                                if (promotedPropertyWithRetrievedProperty.Mapping.Label.LabelText == null || promotedPropertyWithRetrievedProperty.Mapping.Label.LabelText.Length == 0)
                                    promotedPropertyWithRetrievedProperty.Mapping.Label.LabelText = bep.Mapping.LabelControl.LabelText;

                                promotedPropertyWithRetrievedProperty.Base = bep;
                            }
                        }
                    } catch (Exception) {
                    }
                }
            }

            // Now loop through all the LookUpProperties involved, retrieving their values on this occasion,
            // once the copy above has bound each to its retrieved base property.
            if (!includeAllLookUpValues) {
                // With IncludeAllLookUpValues set, this pass over ListFields is skipped.
                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(sessionSecurityProperties, dataObjectCacheController, userAccessTokenProvider, webClientExceptionHandler);

                foreach (BusinessEntityProperty bep in ListFields) {
                    // In the list fields it is not possible to look up input or labels by default. Therefore catch it, and fill it with what's expected in terms of LookUpValue
                    BaseEntityPropertyMappingInput personalizedInput = bep.Mapping.Base.InputControl;
                    BaseEntityPropertyLookUp personalizedInputLookUp = bep.Base.InputLookUp;
                    // The input lookup runs first, then the label lookup; when both are
                    // configured, the label result is the one left in LookUpValue.
                    if (personalizedInput != null) {
                        if (personalizedInput.LookUp != null) {
                            // The value looked up is the base property's value, which the copy
                            // above has just bound.
                            personalizedInputLookUp.FieldValue = bep.Base.ValueToString;
                            bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(personalizedInputLookUp);
                        }

                        // LookUpCodeValue is taken from the lookup even when the mapping defines
                        // no LookUp to run.
                        bep.LookUpCodeValue = personalizedInputLookUp.CodeValueToString;
                    }

                    BaseEntityPropertyMappingLabel personalizedLabel = bep.Mapping.Base.LabelControl;
                    BaseEntityPropertyLookUp personalizedLabelLookUp = bep.Base.LabelLookUp;
                    if (personalizedLabel != null) {
                        if (personalizedLabel.LookUp != null) {
                            personalizedLabelLookUp.FieldValue = bep.Base.ValueToString;
                            bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(personalizedLabelLookUp);
                        }

                        bep.LookUpCodeValue = personalizedLabelLookUp.CodeValueToString;
                    }
                }
            }

            // Edit needs Retrieve permission; any other mode needs Create permission.
            if (!ignoreSecurity) {
                if (editMode == EditModes.Edit) {
                    accessDenied = !RetrievePermission();
                } else {
                    accessDenied = !CreatePermission();
                }
            }

            // ignoreSecurity is checked again, so a denial left from an earlier fetch does not
            // apply when security is skipped.
            if (!ignoreSecurity && accessDenied) {
                // On denial every promoted value is cleared, and none of the following preparation
                // or triggers run.
                foreach (BusinessEntityProperty bep in Properties) {
                    bep.Value = null;
                }

                errors.Add(new Silver.Core.Error("Insufficient rights"));

            } else {
                // Created once and kept, so later fetches and lookups on this entity share it.
                if (dataObjectCacheController == null)
                    dataObjectCacheController = new SilverDataObjectCacheController();

                // One lookup data object serves all properties, so its errors can be copied once
                // below.
                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(sessionSecurityProperties, dataObjectCacheController, userAccessTokenProvider, webClientExceptionHandler);

                // Each property's input and label lookups are resolved against the current values,
                // after filling any query extension appends that refer to another property.
                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.Input != null) {
                        if (bep.Mapping.Input.LookUp != null) {

                            // Handle possible query extensions with appends for runtime evaluations
                            if (bep.Mapping.Input.LookUp.LookUpDomainBase.QueryExtensions != null) {
                                LookUpQueryExtensionsWhere where = bep.Mapping.Input.LookUp.LookUpDomainBase.QueryExtensions.Where;

                                foreach (LookUpQueryExtensionsWhereAppend append in where.Appends) {
                                    if (append.FieldValueFunction.Length > 0) {
                                        // An append such as
                                        // "BusinessEntityProperty:Order.CustomerId" takes that
                                        // property's current value as text before the lookup runs.
                                        if (append.FieldValueFunction.StartsWith("BusinessEntityProperty:")) {
                                            string targetPropertyName = append.FieldValueFunction.Replace("BusinessEntityProperty:", "");
                                            BusinessEntityProperty targetProperty = FindBusinessEntityProperty(targetPropertyName);

                                            if (targetProperty != null) {
                                                append.FieldValue = targetProperty.ValueToString;
                                            } else {
                                                // A missing target property is recorded, but the
                                                // lookup still runs with the append as it was.
                                                errors.Add(new Silver.Core.Error("Targeted property not found"));
                                            }
                                        }
                                    }
                                }
                            }

                            // The input lookup is instantiated afresh for each property and given
                            // the property's value to look up.
                            BaseEntityPropertyLookUp bepl = bep.InstantiateInputLookUp();

                            bepl.FieldValue = bep.ValueToString;

                            bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bepl);
                        }
                    }

                    if (bep.Mapping.Label != null) {
                        if (bep.Mapping.Label.LookUp != null) {

                            // Handle possible query extensions with appends for runtime evaluations
                            if (bep.Mapping.Label.LookUp.LookUpDomainBase.QueryExtensions != null) {
                                LookUpQueryExtensionsWhere where = bep.Mapping.Label.LookUp.LookUpDomainBase.QueryExtensions.Where;

                                foreach (LookUpQueryExtensionsWhereAppend append in where.Appends) {
                                    if (append.FieldValueFunction.Length > 0) {
                                        if (append.FieldValueFunction.StartsWith("BusinessEntityProperty:")) {
                                            string targetPropertyName = append.FieldValueFunction.Replace("BusinessEntityProperty:", "");
                                            BusinessEntityProperty targetProperty = FindBusinessEntityProperty(targetPropertyName);

                                            if (targetProperty != null) {
                                                append.FieldValue = targetProperty.ValueToString;
                                            } else {
                                                errors.Add(new Error("Targeted property not found"));
                                            }
                                        }
                                    }
                                }
                            }

                            // The label lookup runs after the input lookup, so its result replaces
                            // LookUpValue when both exist.
                            bep.Base.LabelLookUp.FieldValue = bep.ValueToString;

                            bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.Base.LabelLookUp);
                        }
                    }
                }

                // Lookup errors are collected once all properties are done.
                foreach (Silver.Core.Error error in lookUpDataObject.Errors)
                    errors.Add(error);

                // An empty key forces AddNew even if a mode was set before the call.
                if (primaryKeyValue == "") {
                    editMode = EditModes.AddNew;
                }

                try {
                    // Signature sources are preserved and, because this is not an update, OnAddNew
                    // sources apply only in AddNew mode.
                    EnforceSettings(true, false);
                } catch (Exception e) {
                    errors.Add(new Error("Fetch:" + e.Message));
                }

                // Order matters: runtime values and method parameters are prepared before
                // PreValidateMethods, which compares against the parameter values
                // PrepareRuntimeMethods has just evaluated.
                ConstructNavigateUrls();
                PrepareRuntimeValues();
                PrepareRuntimeMethods();
                PrepareRuntimeSearches();
                PreValidateMethods();

                // Retrieve triggers need a solution configuration and a non-empty key.
                if (solutionConfiguration != null) {
                    if (primaryKeyValue.Length > 0) {

                        // Solution defined. This means solution-specific user behaviour. E.g., OpenTriggers (email reader opens)
                        foreach (BusinessEntityTrigger trigger in Configuration.Triggers) {
                            // ignoreTriggers suppresses every trigger except those marked
                            // DoNotIgnore.
                            if (!ignoreTriggers || trigger.DoNotIgnore) {
                                if (trigger.CrudAction == BusinessEntityTriggerCrudAction.Retrieve) {
                                    SmtpClient smtpClient = null;

                                    // The SMTP client is made only when there are recipients, and
                                    // it is shared by all of them.
                                    if (trigger.EmailRecipients.Count > 0) {
                                        smtpClient = new SmtpClient(solutionConfiguration.SmtpServerAddress, solutionConfiguration.SmtpServerPort);

                                        // Credentials are set only when both user name and
                                        // password are present; a user domain is added when given.
                                        if (solutionConfiguration.SmtpServerUsername.Length > 0 && solutionConfiguration.SmtpServerPassword.Length > 0) {
                                            if (solutionConfiguration.SmtpServerUserDomain.Length > 0) {
                                                smtpClient.Credentials = new System.Net.NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword, solutionConfiguration.SmtpServerUserDomain);
                                            } else {
                                                smtpClient.Credentials = new System.Net.NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword);
                                            }                                            
                                        }
                                    }

                                    foreach (BusinessEntityTriggerEmailRecipient recipient in trigger.EmailRecipients) {
                                        try {
                                            // Each recipient is sent separately, so one failure
                                            // does not stop the others.
                                            MailMessage message = new MailMessage(solutionConfiguration.MailFromAddress, recipient.EmailAddress);

                                            if (recipient.EmailSubject.Trim().Length == 0) {
                                                // For solution "Sales", entity UI name "Order" and
                                                // identifier "1042", the subject becomes
                                                // "Notification | Sales | Order | 1042 | Opened".
                                                message.Subject = "Notification | " + solutionConfiguration.Name + " | " + this.Configuration.UiName + " | " + this.EntityIdentifier + " | Opened";
                                            } else {
                                                // A configured subject is placed in front, followed
                                                // by ": ".
                                                message.Subject = recipient.EmailSubject + ": Notification | " + solutionConfiguration.Name + " | " + this.Configuration.UiName + " | " + this.EntityIdentifier + " | Opened";
                                            }

                                            message.IsBodyHtml = recipient.EmailBodyIsHtml;

                                            smtpClient.Send(message);

                                            // Successes are shown only when the recipient asks for
                                            // user notifications, with a default text when no
                                            // message is configured.
                                            if (recipient.ShowUserNotifications) {
                                                if (recipient.SuccessMessage.Trim().Length == 0) {
                                                    triggerNotifications.Add(new Silver.Core.Error("Notification sent"));
                                                }
                                                else {
                                                    triggerNotifications.Add(new Silver.Core.Error(recipient.SuccessMessage));
                                                }
                                            }
                                        } catch (Exception e) {
                                            // Failures reach triggerErrors only when the recipient
                                            // asks for user errors; otherwise they are dropped.
                                            if (recipient.ShowUserErrors) {
                                                if (recipient.FailureMessage.Trim().Length == 0) {
                                                    triggerErrors.Add(new Silver.Core.Error("Notification failed: " + e.Message));
                                                } else {
                                                    triggerErrors.Add(new Silver.Core.Error(recipient.FailureMessage));
                                                }
                                            }
                                        }
                                    }

                                    // An extended method runs only when it exists and its
                                    // PreValidationResult is false; success and failure are
                                    // reported as the method's settings ask.
                                    foreach (BusinessEntityTriggerExtendedMethod extendedMethod in trigger.ExtendedMethods) {
                                        try {
                                            if (Methods.Find(p => p.Name.ToLower() == extendedMethod.MethodName.ToLower()) != null) {
                                                if (!Methods.Find(p => p.Name == extendedMethod.MethodName).PreValidationResult) {
                                                    if (ExecuteMethod(extendedMethod.MethodName)) {
                                                        if (extendedMethod.ShowUserNotifications) {
                                                            if (extendedMethod.SuccessMessage.Trim().Length > 0) {
                                                                triggerNotifications.Add(new Silver.Core.Error(extendedMethod.SuccessMessage));
                                                            } else {
                                                                triggerNotifications.Add(new Silver.Core.Error("Method " + extendedMethod.MethodName + " succeeded"));
                                                            }
                                                        }
                                                    } else {
                                                        if (extendedMethod.ShowUserErrors) {
                                                            if (extendedMethod.FailureMessage.Trim().Length > 0) {
                                                                triggerErrors.Add(new Silver.Core.Error(extendedMethod.FailureMessage));
                                                            } else {
                                                                triggerErrors.Add(new Silver.Core.Error("Method " + extendedMethod.MethodName + " failed"));
                                                            }
                                                        }
                                                    }
                                                }
                                            } else {
                                                if (extendedMethod.ShowUserErrors) {
                                                    triggerErrors.Add(new Silver.Core.Error("Method " + extendedMethod.MethodName + " invalid"));
                                                }
                                            }
                                        } catch (Exception e) {
                                            // Exceptions here go to errors rather than
                                            // triggerErrors.
                                            errors.Add(new Silver.Core.Error("Method " + extendedMethod.MethodName + " failed: " + e.Message));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region IBusinessEntity Members

        /// <summary>
        /// The rule interface passes business objects that must be SilverBusinessObjects, and its
        /// property list is converted before delegating.
        /// </summary>
        void IRuleBusinessEntity.Fetch(string primaryKeyValue, IRuleBusinessObjects businessObjects, List<IRuleBusinessEntityProperty> parameters, bool ignoreSecurity, bool ignoreTriggers) {
            this.Fetch(primaryKeyValue, (SilverBusinessObjects)businessObjects, BusinessEntityProperties.GetProperties(parameters), ignoreSecurity, ignoreTriggers);
        }


        /// <summary>
        /// Writes signature values into the search entity so that retrieval is limited to matching
        /// records. For each promoted property of the search entity's base entity whose source is a
        /// signature, the source is evaluated and stored in the search property with the same base
        /// property name.
        /// </summary>
        public void EnforceSearchSettings(BaseEntity searchEntity, bool overrulableSignatures) {

            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);

            foreach (BusinessEntityProperty property in Properties) {
                if (property.Mapping.Base.BaseEntityName == searchEntity.Configuration.Name && property.Mapping.Source != null && property.Mapping.Source.IsSignature) {
                    // Matching is by base property name within the search entity; a property with
                    // no counterpart is skipped.
                    BaseEntityProperty expectedMatch = searchEntity.Properties.Find(p => (p.Mapping.BaseEntityPropertyName == property.Mapping.Base.BaseEntityPropertyName));
                    if (expectedMatch != null) {
                        try {
                            ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.EnforceSearchSettings: ");
                            // The source type is decided from the identifier text alone, whichever
                            // evaluator recognises it below.
                            ValueEvaluatorType valueEvaluatorContextType = ValueEvaluator.ValueType(property.Mapping.Source.Identifier);

                            // The chain tries a basement call object, a basement expression, a
                            // security property, a constant and a remainder expression, stopping
                            // at the first that recognises the identifier.
                            if (valueEvaluator.EvaluateBasementCall(property.Mapping.Source.IdentifierBasementCall, property.Mapping.Source.BasementDomain, property.Mapping.Source.BasementIdentifier) ||
                                valueEvaluator.EvaluateBasementCall(property.Mapping.Source.Identifier, property.Mapping.Source.BasementDomain, property.Mapping.Source.BasementIdentifier) ||
                                valueEvaluator.EvaluateSecurityProperty(property.Mapping.Source.Identifier) ||
                                valueEvaluator.EvaluateConstant(property.Mapping.Source.Identifier) ||
                                valueEvaluator.EvaluateRemainder(property.Mapping.Source.Identifier)) {
                                // Since the source is a signature, any kind of source may be evaluated.
                                // Constant signatures may be overruled by the current property value when requested.
                                if (valueEvaluator.Errors.Count == 0) {
                                    // With overrulableSignatures, a constant source "Active" gives
                                    // way to a current value "Archived"; without it the search
                                    // uses "Active".
                                    if (valueEvaluatorContextType == ValueEvaluatorType.Constant) {
                                        if (!overrulableSignatures) {
                                            expectedMatch.Value = valueEvaluator.Value;
                                        } else {
                                            expectedMatch.Value = property.Value;
                                        }
                                    } else {
                                        expectedMatch.Value = valueEvaluator.Value;
                                    }
                                } else errors.AddRange(valueEvaluator.Errors);
                            }
                        } catch (Exception e) {
                            // An exception on one property is recorded, and the others are still
                            // processed.
                            errors.Add(new Silver.Core.Error("BusinessEntity.EnforceSearchSettings: " + e.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty base entity name applies settings across every base entity.
        /// </summary>
        public void EnforceSettings(bool preserveSignatures, bool onUpdate) {
            EnforceSettings("", preserveSignatures, onUpdate);
        }

        /// <summary>
        /// Applies each property's configured source. For properties with a source, restricted to
        /// one base entity when a name is given, it decides whether the evaluated value may
        /// overwrite the current value, then evaluates according to the source type the identifier
        /// implies.
        /// </summary>
        public void EnforceSettings(string baseEntityName, bool preserveSignatures, bool onUpdate) {
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);

            List<BusinessEntityProperty> bepList = null;
            // A null or empty name selects every property that has a source.
            if (baseEntityName != null && baseEntityName.Length > 0)
                bepList = this.Properties.FindAll(p => p.Mapping.Source != null && p.Mapping.Base.BaseEntityName == baseEntityName);
            else
                bepList = this.Properties.FindAll(p => p.Mapping.Source != null);

            foreach (BusinessEntityProperty bep in bepList) {
                    bool exec;

                    // Signature sources follow preserveSignatures. On update, an OnUpdate source
                    // applies in Edit mode when the value is empty or read-only; otherwise an
                    // OnAddNew source applies in AddNew mode. For example, on update in Edit mode
                    // a value "" is overwritten, while "x" on an editable property is kept.
                    if (onUpdate) {
                        if (bep.Mapping.Source.IsSignature) {
                            exec = preserveSignatures;
                        } else {
                            exec = (bep.Mapping.Source.OnUpdate && this.EditMode == EditModes.Edit && (bep.ValueToString.Length == 0 || bep.ReadOnly == true));
                        }
                    } else {
                        if (bep.Mapping.Source.IsSignature) {
                            exec = preserveSignatures;
                        } else {
                            exec = (bep.Mapping.Source.OnAddNew && this.EditMode == EditModes.AddNew);
                        }
                    }

                    try {
                        // A fresh evaluator per property keeps errors separate.
                        ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.EnforceSettings: ");
                        ValueEvaluatorType valueEvaluatorContextType = ValueEvaluator.ValueType(bep.Mapping.Source.Identifier);

                        switch (valueEvaluatorContextType) {
                            case ValueEvaluatorType.BasementCall:
                                // SourceCalculatedValue is stored even when exec is false, so the
                                // computed value stays available without replacing the current
                                // one.
                                if (valueEvaluator.EvaluateBasementCall(bep.Mapping.Source.IdentifierBasementCall, bep.Mapping.Source.BasementDomain, bep.Mapping.Source.BasementIdentifier)) {
                                    if (valueEvaluator.Errors.Count == 0) {
                                        if (exec)
                                            bep.Value = valueEvaluator.Value;

                                        bep.SourceCalculatedValue = valueEvaluator.Value;

                                        // TreatAsBoolean maps the evaluated value onto the
                                        // configured true or false value regardless of exec; a
                                        // non-boolean result makes the cast throw, which the catch
                                        // below records.
                                        if (bep.Mapping.Base.TreatAsBoolean) {
                                            // Derivation assumes that when an executable response is derived, it is a boolean
                                            if ((bool)valueEvaluator.Value)
                                                bep.Value = bep.Mapping.Base.BooleanTrueValue;
                                            else
                                                bep.Value = bep.Mapping.Base.BooleanFalseValue;
                                        }
                                    } else errors.AddRange(valueEvaluator.Errors);
                                }
                                break;
                            case ValueEvaluatorType.Basement:
                                // Same handling as a basement call object, with the identifier
                                // itself as the expression.
                                if (valueEvaluator.EvaluateBasementCall(bep.Mapping.Source.Identifier, bep.Mapping.Source.BasementDomain, bep.Mapping.Source.BasementIdentifier)) {
                                    if (valueEvaluator.Errors.Count == 0) {
                                        if (exec)
                                            bep.Value = valueEvaluator.Value;

                                        bep.SourceCalculatedValue = valueEvaluator.Value;

                                        if (bep.Mapping.Base.TreatAsBoolean) {
                                            // Derivation assumes that when an executable response is derived, it is a boolean
                                            if ((bool)valueEvaluator.Value)
                                                bep.Value = bep.Mapping.Base.BooleanTrueValue;
                                            else
                                                bep.Value = bep.Mapping.Base.BooleanFalseValue;
                                        }
                                    } else errors.AddRange(valueEvaluator.Errors);
                                }
                                break;
                            case ValueEvaluatorType.SecurityProperty:
                                // Security property sources change nothing unless exec is true.
                                if (valueEvaluator.EvaluateSecurityProperty(bep.Mapping.Source.Identifier)) {
                                    if (valueEvaluator.Errors.Count == 0) {
                                        if (exec) {
                                            bep.Value = valueEvaluator.Value;
                                            bep.SourceCalculatedValue = valueEvaluator.Value;
                                        }
                                    }
                                }
                                break;
                                case ValueEvaluatorType.Constant:
                                if (valueEvaluator.EvaluateConstant(bep.Mapping.Source.Identifier)) { 
                                    if (valueEvaluator.Errors.Count == 0) {
                                        /* Semantics:
                                        -       OnAdd   Onupdate    EditMode    Behaviour
                                        I       0       0           X           SET VALUE
                                        II      1       0           AddNew      SET VALUE
                                        III     0       1           Edit        SET VALUE
                                        IV      1       1           Edit        SET VALUE
                                        IV      1       1           AddNew      SET VALUE
                                        V       1       0           Edit        - X -
                                        VI      0       1           AddNew      - X -
                                        */
                                        // SET VALUE
                                        if (exec) {
                                            bep.Value = valueEvaluator.Value;
                                            bep.SourceCalculatedValue = valueEvaluator.Value;
                                        }

                                        // SET VALUE for rule I (not onupdate, not onadd, typically implying that a DefaultSearchValue can be used)
                                        if (!bep.Mapping.Source.OnAddNew && !bep.Mapping.Source.OnUpdate && !bep.Mapping.Source.IsSignature && this.editMode == EditModes.AddNew) {
                                            // Example: a constant with neither OnAddNew nor
                                            // OnUpdate and no signature is set in AddNew mode and
                                            // left alone in Edit mode.
                                            bep.Value = valueEvaluator.Value;
                                            bep.SourceCalculatedValue = valueEvaluator.Value;
                                        }
                                    } else errors.AddRange(valueEvaluator.Errors);
                                }
                                break;
                            // Identifiers of type None need no evaluation.
                            case ValueEvaluatorType.None:
                                break;
                            default:
                                // Any other type is reported for each property.
                                errors.Add(new Silver.Core.Error("BusinessEntity.EnforceSettings: Can not evaluate Source (" + bep.Mapping.PropertyName + ")"));
                                break;
                        }

                    } catch (Exception e) {
                        // The property name and identifier are included to locate the failing
                        // source.
                        errors.Add(new Silver.Core.Error("BusinessEntity.excEnforceSettingsIdentifier: " + e.Message + " [" + bep.Mapping.PropertyName + "][" + bep.Mapping.Source.Identifier + "]"));
                    }
            }
        }

        /// <summary>
        /// Builds each property's navigation URL from its label configuration: the base path, then
        /// each parameter as name and value, with "BusinessEntity:" values read from a base entity
        /// property. For base path "/Order.aspx" and parameters id = "BusinessEntity:Order.Id"
        /// (value 7) and mode = "view", the result is "/Order.aspx?id=7&amp;mode=view".
        /// </summary>
        public void ConstructNavigateUrls() {

            foreach (BusinessEntityProperty bep in Properties) {
                // Only properties whose label defines a NavigateUrl are touched; the others keep
                // their URL.
                if (bep.Mapping.Label.NavigateUrl != null) {
                    string url = "";

                    url = bep.Mapping.Label.NavigateUrl.BasePath;

                    foreach (UrlConstructionParameter parameter in bep.Mapping.Label.NavigateUrl.Parameters) {
                        // The first parameter gets "?" unless the base path already has a query,
                        // as in "/x?a=1", which gives "/x?a=1&id=7".
                        if (url == bep.Mapping.Label.NavigateUrl.BasePath && !bep.Mapping.Label.NavigateUrl.BasePath.Contains("?")) {
                            url = url + "?" + parameter.Name + "=";
                        } else {
                            url = url + "&" + parameter.Name + "=";
                        }

                        if (parameter.Value.StartsWith("BusinessEntity:")) {
                            if (parameter.Value.Contains(".")) {
                                string query = parameter.Value.Replace("BusinessEntity:", "");
                                int dotPosition = query.IndexOf(".");
                                string baseEntityName = query.Substring(0, dotPosition);
                                string propertyName = query.Substring(dotPosition + 1, query.Length - dotPosition - 1);
                                
                                // An unknown base entity or property leaves the parameter with an
                                // empty value and no error.
                                if (baseEntities.Find(x => x.Configuration.Name == baseEntityName) != null) {
                                    IBaseEntity baseEntity = baseEntities.Find(x => x.Configuration.Name == baseEntityName);

                                    if (baseEntity.Properties.Find(q => q.Name == propertyName) != null) {
                                        url += baseEntity.Properties.Find(q => q.Name == propertyName).ValueToString;
                                    }
                                }
                            } else {
                                // A BusinessEntity value without a dot is reported, and the
                                // parameter stays empty.
                                errors.Add(new Silver.Core.Error("FullyQualified name expected: [" + parameter.Value + "] [BusinessEntity.ConstructNavigateUrl]"));
                            }

                        } else {
                            url += parameter.Value;
                        }
                    }

                    // The target comes straight from configuration.
                    bep.NavigateUrl = url;
                    bep.NavigateTarget = bep.Mapping.Label.NavigateUrl.Target;
                }
            }
        }
               
        /// <summary>
        /// Lets the formatter prepare the display value of every promoted property.
        /// </summary>
        public void PrepareUIValues(SilverDataFormatter dataFormatter) {
            foreach (BusinessEntityProperty bep in this.properties) {
                dataFormatter.PrepareUIValue(bep);
            }
        }

        #endregion IBusinessEntity Members

        #region IRuleBusinessEntity Members

        public BusinessEntityProperty FindBusinessEntityProperty(string baseEntityName, string propertyName) {
            return Property(baseEntityName, propertyName);
        }

        public BusinessEntityProperty FindBusinessEntityProperty(string propertyName) {
            return Property(propertyName);
        }

        /// <summary>
        /// Qualified lookup matches the mapping's PropertyName and then the base entity name; it
        /// returns null when either does not match.
        /// </summary>
        public BusinessEntityProperty Property(string baseEntityName, string propertyName) {
            List<BusinessEntityProperty> bepList = properties.FindAll(p => p.Mapping.PropertyName == propertyName);
            return bepList.Find(p => p.Mapping.Base.BaseEntityName == baseEntityName);
        }

        /// <summary>
        /// Resolves a property name. A qualified name such as "Order.Status" is split and trimmed
        /// into base entity and property. An unqualified name is matched on the base property name,
        /// taking the first match for SingleEntity and otherwise preferring the main base entity,
        /// then synced ones in ascending CrudPosition. A null name is treated as empty.
        /// </summary>
        public BusinessEntityProperty Property(string propertyName) {
            BusinessEntityProperty bep = null;

            if (propertyName == null) {
                propertyName = "";
            }

            if (propertyName.Contains(".")) {
                string[] split = propertyName.Split('.');
                bep = Property(split[0].Trim(), split[1].Trim());
            } else {

                // Master entity has priority, then the synced entities in crud order
                IBaseEntity baseEntity = null;

                if (Configuration.Composition == "SingleEntity") {
                    // SingleEntity has one base entity to search, so the first match is taken.
                    bep = properties.Find(p => p.BaseMappingBaseEntityPropertyName == propertyName);
                } else {

                    List<BusinessEntityProperty> props = properties.FindAll(p => p.BaseMappingBaseEntityPropertyName == propertyName);
                    if (props.Count == 1) {
                        bep = props[0];

                    } else if (props.Count > 1) {
                        // With "Status" on both the main Order and a synced Invoice, Order's
                        // property is returned.
                        baseEntity = baseEntities.Find(p => p.BehaviourIsMain);
                        bep = props.Find(p => p.BaseMappingBaseEntityName == baseEntity.Configuration.Name);

                        if (bep == null) {
                            // Synced entities are tried in ascending CrudPosition until one has
                            // the property.
                            baseEntities.Where(p => p.BehaviourIsSynced).OrderBy(p => p.Configuration.CrudPosition).ToList().ForEach(p => {
                                if (bep == null) {
                                    bep = props.Find(q => q.BaseMappingBaseEntityName == p.Configuration.Name);
                                }
                            });
                        }
                    }
                }
            }

            return bep;
        }

        /// <summary>
        /// Every promoted property matching both names receives the value; with no match nothing
        /// changes.
        /// </summary>
        public void SetPropertyValue(string baseEntityName, string baseEntityPropertyName, object _value) {
            foreach (BusinessEntityProperty property in Properties) {
                if (property.Base.Mapping.BaseEntityName == baseEntityName &&
                    property.Base.Mapping.BaseEntityPropertyName == baseEntityPropertyName
                ) {
                    property.Value = _value;
                }
            }
        }

        public HashSet<string> GetPromotedProperties(string baseEntityName) {
            // The set belongs to the named base entity, which must exist.
            return this.baseEntities.Find(p => p.Configuration.Name == baseEntityName).PromotedProperties;
        }
        #endregion IRuleBusinessEntity Members

        #region IBusinessEntity Members

        /// <summary>
        /// With domain order-by appends, all values, operators and order flags are cleared and only
        /// the listed properties are ordered; otherwise the base list configuration decides. The
        /// entity itself is changed and returned.
        /// </summary>
        public BusinessEntity MakeSearchEntity(SilverBusinessEntityListConfiguration listConfiguration) {
            List<IBusinessEntityListQueryExtensionsOrderByAppend> list = listConfiguration.Domains.QueryExtensionsOrderByAppends;

            if (list.Count > 0) {
                // If there're one or more domain defined order byappends, we ignore search mode settings completely. SQL append should tell it all.
                properties.ForEach(p => {
                    p.RuntimeOrderFieldActive = false;
                    p.Value = null;
                    p.SearchOperator = "";
                });

                list.ForEach(p => {
                    this.Property(p.PropertyName).RuntimeOrderFieldActive = true;
                    // Only exactly "ASC" orders ascending; "asc" or "DESC" order descending.
                    this.Property(p.PropertyName).RuntimeOrderDirection = (p.Direction == "ASC") ? OrderPropertyDefaultSortOrder.Ascending : OrderPropertyDefaultSortOrder.Descending;
                });

                return this;
            } else return MakeSearchEntity(listConfiguration.Base);
        }

        /// <summary>
        /// Same as the overload above, falling back to the default search state taken from the
        /// mappings.
        /// </summary>
        public BusinessEntity MakeSearchEntity(BusinessEntityListConfiguration listConfiguration) {
            List<IBusinessEntityListQueryExtensionsOrderByAppend> list = listConfiguration.Domains.QueryExtensionsOrderByAppends;

            if (list.Count > 0) {
                // If there're one or more domain defined order byappends, we ignore search mode settings completely. SQL append should tell it all.
                properties.ForEach(p => {
                    p.RuntimeOrderFieldActive = false;
                    p.Value = null;
                    p.SearchOperator = "";
                });

                list.ForEach(p => {
                    this.Property(p.PropertyName).RuntimeOrderFieldActive = true;
                    this.Property(p.PropertyName).RuntimeOrderDirection = (p.Direction == "ASC") ? OrderPropertyDefaultSortOrder.Ascending : OrderPropertyDefaultSortOrder.Descending;
                });

                return this;
            } else return MakeSearchEntity();
        }

        /// <summary>
        /// Resets this entity in place for searching: values, IN values and operators are cleared,
        /// and ordering comes from each mapping, active only for order fields whose direction is
        /// not Unsorted.
        /// </summary>
        public BusinessEntity MakeSearchEntity() {
            foreach (BusinessEntityProperty bep in Properties) {
                bep.Value = null;
                bep.InValues = null;
                bep.SearchOperator = "";
                bep.RuntimeOrderFieldActive = (bep.Mapping.Order.OrderField && bep.Mapping.Order.OrderDirection != OrderPropertyDefaultSortOrder.Unsorted);
                bep.RuntimeOrderDirection = bep.Mapping.Order.OrderDirection;
            }

            return this;
        }

        IRuleBusinessEntity IRuleBusinessEntity.MakeSearchEntity() {
            return MakeSearchEntity();
        }
        #endregion IBusinessEntity Members

        
        /// <summary>
        /// Rule XML is built from the rule view of the promoted properties.
        /// </summary>
        public XmlDocument GetRulesXML() {
            return SilverBusinessRulesUtils.GetRulesXML(Properties.GetRuleProperties());
        }

        
        /// <summary>
        /// Fills the query extension appends of the input and label lookups of InputProperties with
        /// current property or security values.
        /// </summary>
        public void PrepareLookUps() {
            foreach (BusinessEntityProperty bep in this.InputProperties) {

                if (bep.Mapping.Input.LookUp != null) {
                    if (bep.Mapping.Input.LookUp.LookUpDomainBase != null) {
                        PrepareLookUpQueryExtensions(bep.Mapping.Input.LookUp.LookUpDomainBase.QueryExtensions);

                    }
                }

                if (bep.Mapping.Label.LookUp != null) {
                    if (bep.Mapping.Label.LookUp.LookUpDomainBase != null) {
                        PrepareLookUpQueryExtensions(bep.Mapping.Label.LookUp.LookUpDomainBase.QueryExtensions);
                    }
                }
            }
        }

        #region Public Properties

        [XmlArray]
        public BusinessEntityProperties Properties {
            get { return properties; }
            set { properties = value; }
        }

        List<IRuleBusinessEntityProperty> IRuleBusinessEntity.Properties {
            get { return this.properties.GetRuleProperties(); }
        }

        [XmlArray]
        public Silver.Core.Errors Errors {
            get { return errors; }
            set { errors = value; }
        }

        public Silver.Core.Errors SecurityMessages {
            get { return securityMessages; }
            set { securityMessages = value; }
        }

        /// <summary>
        /// Reading returns the assigned configuration. Assigning it promotes base entity properties
        /// into Properties, orders them, and rebuilds runtime methods and searches from scratch.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityConfiguration Configuration {
            get { return businessEntityConfiguration; }
            set {
                businessEntityConfiguration = value;

                BusinessEntityProperty bep;

                // Promoted properties are appended to the current list, so assigning a
                // configuration twice would add a second set.
                foreach (BaseEntityConfigurationMapping mapping in businessEntityConfiguration.BaseEntityMappings) {
                    // The base entity is found by the mapping's base entity name and used without
                    // a null check, so it must already be in BaseEntities.
                    IBaseEntity baseEntity = this.BaseEntities.Find(p => p.Configuration.Name == mapping.BaseEntity.Name);

                    SQLNameQualifierEx sqlNameQualifierEx = null;
                    // One qualifier per OleDB base entity, reused for all its columns.
                    if (baseEntity.Configuration.BaseEntity.Domain == "OleDB") {
                        sqlNameQualifierEx = new SQLNameQualifierEx(baseEntity.Configuration.BaseEntity.Domains.OleDB.Type);
                    }

                    // Link mappings contribute no properties.
                    if (mapping.Behaviour != "Link") {

                        foreach (BaseEntityProperty baseEntityProperty in baseEntity.Properties) {

                            // The property mapping is chosen by base property name and then base
                            // entity name, so each base property needs a mapping for its own base
                            // entity.
                            List<BusinessEntityPropertyMapping> matchingMappings = businessEntityConfiguration.PropertyMappings.FindAll(p => p.Base.BaseEntityPropertyName == baseEntityProperty.Name);

                            bep = new BusinessEntityProperty(matchingMappings.Find(p => p.Base.BaseEntityName == baseEntity.Configuration.Name));
                            // Only mappings marked Promote become business entity properties.
                            if (bep.Mapping.Promote) {
                                bep.Name = baseEntityProperty.Name;
                                bep.Base = baseEntityProperty;

                                // Repository domains use bracketed names, for example
                                // "[Orders].[Id]".
                                if (baseEntity.Configuration.BaseEntity.Domain == "ESERepository") {
                                    bep.Mapping.FullyQualifiedPropertyName = "[" + baseEntity.Configuration.BaseEntity.Domains.ESERepository.DataTableName + "].[" + baseEntityProperty.Mapping.Domains.ESERepository.DataColumnName + "]";
                                }

                                if (baseEntity.Configuration.BaseEntity.Domain == "ESCRepository") {
                                    bep.Mapping.FullyQualifiedPropertyName = "[" + baseEntity.Configuration.BaseEntity.Domains.ESCRepository.DataTableName + "].[" + baseEntityProperty.Mapping.Domains.ESCRepository.DataColumnName + "]";
                                }

                                // OleDB names are qualified according to the domain's SQL type.
                                // List names use the alias when one is set, else the base entity
                                // name, and the list alias joins that name and the column with an
                                // underscore, so "o" and "Id" give "o_Id" before qualifying.
                                if (baseEntity.Configuration.BaseEntity.Domain == "OleDB") {
                                    bep.Mapping.FullyQualifiedPropertyName = sqlNameQualifierEx.QualifyColumnName(baseEntity.Configuration.BaseEntity.Domains.OleDB.DataTableName, baseEntityProperty.Mapping.Domains.OleDB.DataColumnName);

                                    if (baseEntity.Configuration.BaseEntity.Domains.OleDB.Alias.Length > 0) {
                                        bep.Mapping.FullyQualifiedListPropertyName = sqlNameQualifierEx.QualifyColumnName(baseEntity.Configuration.BaseEntity.Domains.OleDB.Alias, baseEntityProperty.Mapping.Domains.OleDB.DataColumnName);
                                        bep.Mapping.FullyQualifiedListPropertyAlias = sqlNameQualifierEx.QualifyColumnName(baseEntity.Configuration.BaseEntity.Domains.OleDB.Alias + "_" + baseEntityProperty.Mapping.Domains.OleDB.DataColumnName);
                                    } else {
                                        bep.Mapping.FullyQualifiedListPropertyName = sqlNameQualifierEx.QualifyColumnName(baseEntity.Configuration.Name, baseEntityProperty.Mapping.Domains.OleDB.DataColumnName);
                                        bep.Mapping.FullyQualifiedListPropertyAlias = sqlNameQualifierEx.QualifyColumnName(baseEntity.Configuration.Name + "_" + baseEntityProperty.Mapping.Domains.OleDB.DataColumnName);
                                    }
                                }


                                if (baseEntity.Configuration.BaseEntity.Domain == "OData") {
                                    // The fullyqualifiedname only contains the datacolumnname. This means in the bible configuration for every datacolumnname, 
                                    // there's only one baseEntityProperty that carries the OData domain mapping
                                    bep.Mapping.FullyQualifiedPropertyName = baseEntityProperty.Mapping.Domains.OData.PropertyName;
                                }

                                // Only the main base entity's key marks a promoted property as
                                // primary key, which KeyProperty then finds.
                                if (mapping.BehaviourIsMain) {
                                    if (baseEntityProperty.Mapping.PrimaryKey) {
                                        bep.PrimaryKey = true;
                                    }
                                }

                                Properties.Add(bep);
                                baseEntityProperty.Promoted = true;
                            }
                        }
                    }
                }

                // SortingMechanism at runtime
                List<BusinessEntityProperty> propsWithoutOrdinal = Properties.FindAll(p => p.Mapping.OrdinalPosition == 0);
                // Properties with a nonzero ordinal come first in ascending order, with ties
                // keeping their original order, followed by those with ordinal 0. Ordinals 0, 2,
                // 1, 2 for A, B, C, D give C, B, D, A.
                List<BusinessEntityProperty> propsWithOrdinal = Properties.FindAll(p => p.Mapping.OrdinalPosition != 0);

                BusinessEntityProperties sortedProps = new BusinessEntityProperties();
                if (propsWithOrdinal.Count > 0) {
                    // Distinct ordinals in ascending order, each pulling in its properties in list
                    // order.
                    foreach (int ordinalPosition in propsWithOrdinal.Select(p => p.Mapping.OrdinalPosition).OrderBy(p => p).Distinct()) {
                        propsWithOrdinal.FindAll(p => p.Mapping.OrdinalPosition == ordinalPosition).ForEach(p => {
                            sortedProps.Add(p);
                        });
                    }
                }

                foreach (BusinessEntityProperty property in propsWithoutOrdinal)
                    sortedProps.Add(property);

                // The sorted list replaces Properties.
                Properties = sortedProps;

                // Set up runtime methods
                methods = new BusinessEntityRuntimeMethods();
                // Each configured method becomes a runtime copy with its validations and
                // parameters.
                foreach (BusinessEntityMethod method in businessEntityConfiguration.Methods) {
                    BusinessEntityRuntimeMethod runtimeMethod = new BusinessEntityRuntimeMethod();
                    runtimeMethod.Configuration = method;

                    foreach (BusinessEntityValidation validation in method.PreValidation.Validations) {
                        BusinessEntityRuntimeValidation runtimeValidation = new BusinessEntityRuntimeValidation();
                        runtimeValidation.Configuration = validation;

                        runtimeMethod.PreValidation.Validations.Add(runtimeValidation);

                        foreach (BusinessEntityValidationParameter parameter in validation.Parameters) {
                            // The raw values copied into these parameters are replaced later by
                            // PrepareRuntimeMethods.
                            BusinessEntityRuntimeValidationParameter runtimeParameter = new BusinessEntityRuntimeValidationParameter();
                            runtimeParameter.Configuration = parameter;

                            // must be evaluated runtime
                            runtimeParameter.Value = parameter.Value;

                            runtimeValidation.Parameters.Add(runtimeParameter);
                        }
                    }

                    foreach (BusinessEntityMethodParameter parameter in method.Parameters) {
                        BusinessEntityRuntimeMethodParameter runtimeParameter = new BusinessEntityRuntimeMethodParameter();
                        runtimeParameter.Configuration = parameter;
                        // The runtime parameter is named after its target property, the qualified
                        // name that ExecuteMethod splits.
                        runtimeParameter.Name = parameter.PropertyName;

                        // must be evaluated runtime
                        runtimeParameter.NewPropertyValue = parameter.NewPropertyValue;

                        runtimeMethod.Parameters.Add(runtimeParameter);
                    }

                    methods.Add(runtimeMethod);
                }

                // Set up runtime searches
                searches = new BusinessEntityRuntimeSearches();
                // Navigation URLs of searches are resolved later against this entity by
                // PrepareRuntimeSearches.
                foreach (BusinessEntitySearch search in businessEntityConfiguration.Searches) {
                    BusinessEntityRuntimeSearch runtimeSearch = new BusinessEntityRuntimeSearch();
                    runtimeSearch.UiName = search.UiName;
                    runtimeSearch.NavigateURL = new NavigateURL(search.UrlConstruction);

                    searches.Add(runtimeSearch);
                }

            }
        }

        IRuleBusinessEntityConfiguration IRuleBusinessEntity.Configuration {
            get { return businessEntityConfiguration; }
        }

        [XmlIgnore]
        public BusinessEntityProperties SystemProperties {
            get { return systemProperties; }
        }

        [XmlIgnore]
        public BaseEntities BaseEntities {
            get { return baseEntities; }
            set { baseEntities = value; }
        }

        IRuleBaseEntities IRuleBusinessEntity.BaseEntities {
            get { return baseEntities; }
        }

        /// <summary>
        /// Fetch keeps a mode other than None set here; an empty key still switches it to AddNew
        /// once security passes.
        /// </summary>
        public EditModes EditMode {
            get { return editMode; }
            set { editMode = value; }
        }

        #endregion Public Properties

        public BusinessEntityProperty KeyProperty {
            // The first property flagged as primary key, a flag the Configuration setter sets only
            // for the main base entity.
            get { return Properties.Find(p => p.PrimaryKey == true); }
            set {
                BusinessEntityProperty keyProperty = Properties.Find(p => p.PrimaryKey == true);

                if (keyProperty != null)
                    keyProperty = value;
            }
        }

        IRuleBusinessEntityProperty IRuleBusinessEntity.KeyProperty {
            get { return this.KeyProperty; }
        }

        /// <summary>
        /// Key parts for composite keys: a PrimaryKeyComposition such as "OrderId;LineNo" yields
        /// the main base entity's OrderId and LineNo properties, skipping any not found. Without a
        /// composition the key property alone is returned. Parts are not trimmed.
        /// </summary>
        public BusinessEntityProperties KeyPartProperties {
            get {
                BusinessEntityProperties keyParts = new BusinessEntityProperties();

                // Key parts are looked up in the main base entity only.
                string baseEntityName = baseEntities.Find(p => p.BehaviourIsMain).Configuration.Name;

                if (this.KeyProperty.Mapping.Base.PrimaryKeyComposition.Length > 0) {
                    // PrimaryKeyComposition has priority. Parts separated with semicolons.
                    foreach (string part in this.KeyProperty.Mapping.Base.PrimaryKeyComposition.Split(';')) {
                        BusinessEntityProperty bep = FindBusinessEntityProperty(baseEntityName, part);
                        if (bep != null)
                            keyParts.Add(bep);
                    }
                } else {
                    keyParts.Add(this.KeyProperty);
                }

                return keyParts;
            }
        }

        /// <summary>
        /// Properties to show. Hidden properties and those without a PropertyName are left out.
        /// Among those with an empty Type, a guid-typed base property appears only with a CSSilver
        /// label or input control, in either the base or the entity mapping. Properties of other
        /// types appear unless hidden.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityProperties UiProperties {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.Type == "") {
                        if (!bep.HideFromUI) {
                            // Base data type guid is the case that needs a CSSilver control.
                            if (bep.Base.Mapping.DataType != "guid") {
                                if (bep.Mapping.PropertyName != null)
                                    list.Add(bep);
                            } else {
                                // For input and labels, only show CSSilver controls
                                bool alreadyAdded = false;

                                // The label check comes first, and alreadyAdded keeps a property
                                // with both controls from being listed twice.
                                if (bep.Mapping.Base.LabelControl != null) {
                                    if (bep.Mapping.Base.LabelControl.ControlType.StartsWith("CSSilver") || (bep.Mapping.Label.ControlType.StartsWith("CSSilver"))) {
                                        if (bep.Mapping.PropertyName != null)
                                            list.Add(bep);

                                        alreadyAdded = true;
                                    }
                                }

                                if (!alreadyAdded) {
                                    if (bep.Mapping.Base.InputControl != null) {
                                        if (bep.Mapping.Base.InputControl.ControlType.StartsWith("CSSilver") || (bep.Mapping.Input.ControlType.StartsWith("CSSilver"))) {
                                            if (bep.Mapping.PropertyName != null)
                                                list.Add(bep);
                                        }
                                    }
                                }
                            }
                        }
                    } else {
                        if (!bep.HideFromUI) {
                            if (bep.Mapping.PropertyName != null)
                                list.Add(bep);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Properties for input. With an empty Type, these are properties shown on update or taking
        /// part in recalculation; guid-typed ones additionally need recalculation or a CSSilver
        /// label or input control. Properties of other types need an Input mapping.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityProperties InputProperties {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.Type == "") {

                        // Anything but an explicit false for ShowOnUpdate counts as shown.
                        if (bep.Mapping.Input.ShowOnUpdate != false || bep.RecalculationTargetField || bep.RecalculationTriggerField) {
                            if (bep.Mapping.DataType != "guid") {

                                if (bep.Mapping.PropertyName != null)
                                    list.Add(bep);
                            } else {
                                bool alreadyAdded = false;


                                // Taking part in recalculation is enough for a guid property to be
                                // listed.
                                if (!alreadyAdded && (bep.RecalculationTargetField || bep.RecalculationTriggerField)) {
                                    if (bep.Mapping.PropertyName != null)
                                        list.Add(bep);

                                    alreadyAdded = true;
                                }


                                if (!alreadyAdded && bep.Mapping.Base.LabelControl != null) {
                                    if (bep.Mapping.Base.LabelControl.ControlType.StartsWith("CSSilver") || (bep.Mapping.Label.ControlType.StartsWith("CSSilver"))) {
                                        if (bep.Mapping.PropertyName != null)
                                            list.Add(bep);

                                        alreadyAdded = true;
                                    }
                                }


                                if (!alreadyAdded && bep.Mapping.Base.InputControl != null) {
                                    if (bep.Mapping.Base.InputControl.ControlType.StartsWith("CSSilver") || (bep.Mapping.Input.ControlType.StartsWith("CSSilver"))) {
                                        if (bep.Mapping.PropertyName != null)
                                            list.Add(bep);
                                    }
                                }
                            }
                        }
                    } else {
                        if (bep.Mapping.Input != null)
                            list.Add(bep);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Relies on ShowOnAddLink as evaluated by PrepareRuntimeValues.
        /// </summary>
        public BusinessEntityProperties AddNewLinkProperties {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.ShowOnAddLink)
                        list.Add(bep);
                }

                return list;
            }
        }

        /// <summary>
        /// Relies on ShowOnAddNew and the recalculation flags set by PrepareRuntimeValues;
        /// CopyActionProperties extends the same rule with copy targets.
        /// </summary>
        public BusinessEntityProperties CreateNewProperties {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.ShowOnAddNew != false || bep.RecalculationTargetField || bep.RecalculationTriggerField)                        
                        list.Add(bep);
                }

                return list;
            }
        }

        public BusinessEntityProperties CopyActionProperties {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.ShowOnAddNew != false || bep.RecalculationTargetField || bep.RecalculationTriggerField || bep.CopyActionTargetField)
                        list.Add(bep);
                }

                return list;
            }
        }

        /// <summary>
        /// Uses the mapping's static SearchField flag rather than the runtime one, leaving out
        /// signature sources and hidden properties.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityProperties SearchFields {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.Search.SearchField) {
                        if (bep.Mapping.Source != null) {
                            if (!bep.Mapping.Source.IsSignature)
                                if (!bep.HideFromUI)
                                    list.Add(bep);
                        } else {
                            if (!bep.HideFromUI)
                                list.Add(bep);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// List columns, based on the mapping's static ListColumnField flag. A signature source
        /// excludes a property, but for guid-typed properties only the controls decide: a CSSilver
        /// or LookUpLabel label control, or a CSSilver input control. HideFromUI overrides
        /// everything, and properties with a non-empty Type are not listed.
        /// </summary>
        [XmlIgnore]
        public virtual BusinessEntityProperties ListFields {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    bool filterMatch = false;

                    if (bep.Mapping.Type == "") {
                        if (bep.Mapping.List.ListColumnField) {
                            filterMatch = true;

                            if (bep.Mapping.Source != null) {
                                if (!bep.Mapping.Source.IsSignature) {
                                    filterMatch = true;
                                } else {
                                    filterMatch = false;
                                }
                            }

                            // Guid-typed properties start excluded and are readmitted by a
                            // suitable control.
                            if (bep.Mapping.DataType == "guid") {
                                filterMatch = false;
                                if (bep.Mapping.Base.LabelControl != null) {
                                    if (bep.Mapping.Base.LabelControl.ControlType.StartsWith("CSSilver") || bep.Mapping.Base.LabelControl.ControlType.StartsWith("LookUpLabel")) {
                                        if (bep.Mapping.PropertyName != null)
                                            filterMatch = true;
                                    }
                                }

                                if (bep.Mapping.Base.InputControl != null) {
                                    if (bep.Mapping.Input.ControlType.StartsWith("CSSilver")) {
                                        if (bep.Mapping.PropertyName != null)
                                            filterMatch = true;
                                    }
                                }

                            }

                            if (bep.HideFromUI) {
                                filterMatch = false;
                            }
                        }

                        if (filterMatch)
                            list.Add(bep);
                    }
                }

                return list;
            }
        }

        [XmlIgnore]
        public virtual BusinessEntityProperties ListSearchFields {
            get {
                return null;
            }
        }

        /// <summary>
        /// Order fields exclude guid-typed base properties and signature sources.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityProperties OrderFields {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.Order.OrderField && bep.Base.Mapping.DataType != "guid") {
                        if (bep.Mapping.Source != null) {
                            if (!bep.Mapping.Source.IsSignature)
                                list.Add(bep);
                        } else {
                            list.Add(bep);
                        }
                    }
                }

                return list;
            }
        }

        // Analysing - abstract classes should not have own virtual accessors in XmlIgnore. Otherwise, deserialization exceptions may arise.
        public virtual BusinessEntityProperties GroupByFields {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.List != null) {
                        if (bep.Mapping.List.AllowGroupBy || bep.Mapping.List.GroupBy) {
                            list.Add(bep);
                        }
                    }
                }

                return list;
            }
        }


        [XmlIgnore]
        public BusinessEntityProperties ForeignKeySegments {
            get {
                BusinessEntityProperties list = new BusinessEntityProperties();

                foreach (BusinessEntityProperty bep in Properties) {
                    if (bep.Mapping.IsForeignKeySegment) {
                        list.Add(bep);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Builds a readable identifier from properties with IdentifierPart 1 to 99, in that order,
        /// joined with " | ". A part shows its base lookup value when that is non-empty, otherwise
        /// a value formatted by data type. With lookup "Acme" in part 1 and int 42 with ValueFormat
        /// "D5" in part 2, the result is "Acme | 00042".
        /// </summary>
        public string EntityIdentifier {
            get {
                string id = "";

                for (int i = 1; i < 100; i++) {
                    // Part numbers are compared as text, and when parts are duplicated only the
                    // first matching property is used.
                    if (this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()) != null) {
                        if (id.Length > 0)
                            id += " | ";

                        if (this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()).Base.LookUpValue != null) {

                            if (this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()).Base.LookUpValue.ToString().Length > 0) {
                                id += this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()).Base.LookUpValue.ToString();
                            } else {
                                id += this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()).Base.ValueToString;
                            }
                        } else {
                            BusinessEntityProperty bep = this.Properties.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString());
                            if (bep.Value != null) {
                                if (bep.ValueToString.Length > 0) {
                                    switch (bep.Mapping.DataType.ToLower()) {
                                        case "int":
                                            if (bep.Mapping.Base.ValueFormat.Length > 0) {
                                                id += string.Format("{0:" + bep.Mapping.Base.ValueFormat + "}", int.Parse(bep.ValueToString));
                                            } else {
                                                id += bep.Base.ValueToString;
                                            }
                                            break;

                                        case "datetime":
                                            // Values that are not already DateTime are parsed from
                                            // their text before formatting.
                                            if (bep.Value.GetType().FullName == "System.DateTime") {
                                                id += string.Format("{0:dd-MM-yyyy HH:mm}", (DateTime)bep.Value);
                                            } else {
                                                id += string.Format("{0:dd-MM-yyyy HH:mm}", DateTime.Parse(bep.ValueToString));
                                            }
                                            break;

                                        case "date":
                                            if (bep.Value.GetType().FullName == "System.DateTime") {
                                                id += string.Format("{0:dd-MM-yyyy}", ((DateTime)bep.Value).Date);
                                            } else {
                                                id += string.Format("{0:dd-MM-yyyy}", DateTime.Parse(bep.ValueToString).Date);
                                            }
                                            break;

                                        case "time":
                                            if (bep.Value.GetType().FullName == "System.DateTime") {
                                                id += string.Format("{0:HH:mm}", (DateTime)bep.Value);
                                            } else {
                                                id += string.Format("{0:HH:mm}", DateTime.Parse(bep.ValueToString));
                                            }
                                            break;

                                        default:
                                            id += bep.Base.ValueToString;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Falls back to the base primary key value when no part produced text.
                if (id.Length == 0)
                    id = Properties.Find(p => p.Mapping.Base.PrimaryKey).Base.ValueToString;

                return id;
            }
        }

        public BusinessEntityRuntimeMethods Methods {
            get { return methods; }
            set { methods = value; }
        }

        public BusinessEntityRuntimeSearches Searches {
            get { return searches; }
            set { searches = value; }
        }

        /// <summary>
        /// Needed by the business objects and lookups that Fetch and Permission create.
        /// </summary>
        public BusinessEntityProperties SessionSecurityProperties {
            get { return sessionSecurityProperties; }
            set { sessionSecurityProperties = value; }
        }

        /// <summary>
        /// Set by the last Fetch that checked security.
        /// </summary>
        public bool AccessDenied {
            get { return accessDenied; }
        }

        public XmlDocument SettingsDocument {
            get { return settingsDocument; }
            set { settingsDocument = value; }
        }

        /// <summary>
        /// Assigning a solution, together with a non-empty key, enables the retrieve triggers in
        /// Fetch.
        /// </summary>
        public SilverSolutionConfiguration SolutionConfiguration {
            get { return solutionConfiguration; }
            set { solutionConfiguration = value; }
        }

        public Errors Notifications {
            get { return notifications; }
            set { notifications = value; }
        }

        public Errors TriggerErrors {
            get { return triggerErrors; }
            set { triggerErrors = value; }
        }

        public Errors TriggerNotifications {
            get { return triggerNotifications; }
            set { triggerNotifications = value; }
        }

        public SilverBasementCallCache GlobalBasementCallCache {
            get { return globalBasementCallCache; }
            set { globalBasementCallCache = value; }
        }

        /// <summary>
        /// Read-only; Fetch and PrepareFetch clear it.
        /// </summary>
        public SilverBasementCallCache EntityBasementCallCache {
            get { return entityBasementCallCache;  }
        }

        public SilverDataObjectCacheController DataObjectCacheController {
            get { return dataObjectCacheController; }
            set { this.dataObjectCacheController = value; }
        }

        public IUserAccessTokenProvider UserAccessTokenProvider {
            get { return userAccessTokenProvider;  }
            set {
                userAccessTokenProvider = value;
            }
        }

        public ISilverUserSessionProxy UserSessionProxy {
            get { return userSessionProxy; }
            set {
                userSessionProxy = value;
            }
        }

        public IWebClientExceptionHandler WebClientExceptionHandler {
            get { return webClientExceptionHandler; }
            set { webClientExceptionHandler = value; }
        }

        public PrivilegedActions PrivilegedActions {
            get { return privilegedActions; }
            set { privilegedActions = value; }
        }

        /// <summary>
        /// Passed to Retrieve in Fetch; when true, Fetch skips its own lookup pass over ListFields.
        /// </summary>
        public bool IncludeAllLookUpValues {
            get { return includeAllLookUpValues; }
            set { includeAllLookUpValues = value; }
        }

        /// <summary>
        /// Resolves appends whose function names a business entity or security property and stores
        /// the value as text in FieldValue; appends that neither evaluator recognises keep their
        /// current FieldValue.
        /// </summary>
        private void PrepareLookUpQueryExtensions(LookUpQueryExtensions queryExtensions) {

            if (queryExtensions != null) {
                // Resolve business entity and security properties referenced by the query extension appends
                ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);

                foreach (LookUpQueryExtensionsWhereAppend append in queryExtensions.Where.Appends) {
                    if (append.FieldValueFunction.Length > 0) {
                        ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareLookUpQueryExtensions: ");

                        if (valueEvaluator.EvaluateBusinessEntityProperty(append.FieldValueFunction) ||
                            valueEvaluator.EvaluateSecurityProperty(append.FieldValueFunction)) {
                            // At this point, the synch ids are known and filled into business entity properties
                            // This which means we can simply plug in the value retrieved via the synch method
                            
                            if (valueEvaluator.Errors.Count == 0)
                                append.FieldValue = valueEvaluator.ValueToString;

                            else {
                                foreach (Silver.Core.Error error in valueEvaluator.Errors)
                                    errors.Add(error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the given errors to this entity's errors.
        /// </summary>
        protected void CopyToErrorCollection(Errors list) {
            foreach (Silver.Core.Error error in list) {
                errors.Add(error);
            }
        }

        /// <summary>
        /// Replaces the errors collection with a summary line and the detail errors of each base
        /// entity that has errors; data binder errors are reported only for such base entities.
        /// </summary>
        private void SetErrors() {
            this.errors = new Errors();
            foreach (BaseEntity baseEntity in this.BaseEntities) {
                if (baseEntity.Errors.Count > 0) {
                    this.errors.Add(new Error("BaseEntity [" + baseEntity.Configuration.Name + "] contains " + baseEntity.Errors.Count + " errors."));

                    foreach (Error err in baseEntity.Errors) {
                        this.errors.Add(err);
                    }

                    if (baseEntity.DataBinder.Errors.Count > 0) {
                        this.errors.Add(new Error("BaseEntity [" + baseEntity.Configuration.Name + "] DataBinder contains " + baseEntity.DataBinder.Errors.Count + " errors."));

                        foreach (Error err in baseEntity.DataBinder.Errors) {
                            this.errors.Add(err);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the named base entity, or null with an error recorded.
        /// </summary>
        protected IBaseEntity GetBaseEntity(string baseEntityName, string domain) {
            if (this.BaseEntities.Find(p => p.Configuration.Name == baseEntityName) != null) {
                return this.BaseEntities.Find(p => p.Configuration.Name == baseEntityName);
            } else {
                errors.Add(new Silver.Core.Error("BusinessEntity: A request was received from sourcecode requesting a non-existing BaseEntity"));
                return null;
            }
        }

        /// <summary>
        /// Finds business objects whose configuration name equals the base entity's
        /// BusinessObjectName, then the one for the given domain; returns null with an error when
        /// either step fails.
        /// </summary>
        public ISilverBusinessObject GetBusinessObject(string baseEntityName, string domain, SilverBusinessObjects businessObjects) {
            if (this.BaseEntities.Find(p => p.Configuration.Name == baseEntityName) != null) {
                List<ISilverBusinessObject> list = businessObjects.FindAll(p => p.Configuration.Name == this.BaseEntities.Find(o => o.Configuration.Name == baseEntityName).Configuration.BaseEntity.BusinessObjectName);

                if (list.Find(p => p.Configuration.Domain == domain) != null) {
                    return list.Find(p => p.Configuration.Domain == domain);
                } else {
                    errors.Add(new Silver.Core.Error("BusinessEntity: A request was received from sourcecode requesting a non-existing BusinessObject"));
                    return null;
                }
            } else {
                errors.Add(new Silver.Core.Error("BusinessEntity: A request was received from sourcecode requesting a non-existing BaseEntity"));
                return null;
            }
        }

        protected IBaseEntity GetBaseEntity(string baseEntityName) {
            if (this.BaseEntities.Find(p => p.Configuration.Name == baseEntityName) != null) {
                return this.BaseEntities.Find(p => p.Configuration.Name == baseEntityName);
            } else {
                errors.Add(new Silver.Core.Error("BusinessEntity: A request was received from sourcecode requesting a non-existing BaseEntity"));
                return null;
            }
        }

        /// <summary>
        /// Computes search visibility and default search values for each property. SearchField
        /// follows the same rules as in PrepareRuntimeValues. The default value and the range end
        /// are evaluated as a basement expression, basement call, security property or constant;
        /// values none of these recognise leave the defaults as they were.
        /// </summary>
        public void PrepareDefaultSearchValues() {
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);
            ValueEvaluator valueEvaluator = null;

            foreach (BusinessEntityProperty bep in this.properties) {
                if (bep.Mapping.Search != null) {
                    // Hidden properties are not made searchable here.
                    if (bep.HideFromUI) {
                        bep.SearchField = false;
                    } else {
                        valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - SearchField: ");

                        if (valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.SearchFieldBasementCall, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier) ||
                            valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.SearchFieldFunction, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier)) {

                            if (valueEvaluator.Errors.Count == 0) {
                                // The evaluated result must be a boolean for this cast.
                                bep.SearchField = (bool)valueEvaluator.Value;
                            } else {
                                errors.AddRange(valueEvaluator.Errors);
                            }
                        } else {
                            bep.SearchField = bep.Mapping.Search.SearchField;
                        }
                    }
                } else {
                    bep.SearchField = false;
                }

                // Default values are evaluated only when configured text is present.
                if (bep.Mapping.Search != null && bep.Mapping.Search.DefaultSearchValue.Length > 0) {
                    valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareDefaultSearchValues - DefaultSearchValue: ");

                    if (valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.DefaultSearchValue, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier) ||
                        valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.DefaultSearchValueBasementCall, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier) ||
                        valueEvaluator.EvaluateSecurityProperty(bep.Mapping.Search.DefaultSearchValue) ||
                        valueEvaluator.EvaluateConstant(bep.Mapping.Search.DefaultSearchValue)) {

                        if (valueEvaluator.Errors.Count == 0) {
                            bep.DefaultSearchValue = valueEvaluator.Value;
                        } else {
                            errors.AddRange(valueEvaluator.Errors);
                        }
                    }
                }

                if (bep.Mapping.Search != null && bep.Mapping.Search.DefaultSearchRangeEndValue.Length > 0) {
                    valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareDefaultSearchValues - DefaultSearchRangeEndValue: ");

                    if (valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.DefaultSearchRangeEndValue, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier) ||
                        valueEvaluator.EvaluateBasementCall(bep.Mapping.Search.DefaultSearchRangeEndValueBasementCall, bep.Mapping.Search.Domain, bep.Mapping.Search.Identifier) ||
                        valueEvaluator.EvaluateSecurityProperty(bep.Mapping.Search.DefaultSearchRangeEndValue) ||
                        valueEvaluator.EvaluateConstant(bep.Mapping.Search.DefaultSearchRangeEndValue)) {

                        if (valueEvaluator.Errors.Count == 0) {
                            bep.DefaultSearchRangeEndValue = valueEvaluator.Value;
                        } else {
                            errors.AddRange(valueEvaluator.Errors);
                        }
                    }
                }
            }
        }

        public List<BusinessEntityProperty> PrepareRuntimeValues(List<BusinessEntityProperty> properties, BusinessEntityProperty triggerProperty) {
            var targetPropertiesWithoutCaching = new List<BusinessEntityProperty>();

            if (entityBasementCallCache.Count > 0) {
                string propertyQuery = "BusinessEntityProperty:" + triggerProperty.Mapping.Base.BaseEntityName + "." + triggerProperty.Mapping.PropertyName;

                bool cachedBasementCallFound = false;
                foreach (SilverBasementCallCacheItem cacheItem in entityBasementCallCache) {
                    if (cacheItem.Query.Contains(propertyQuery)) {
                        cachedBasementCallFound = true;
                        break;
                    }
                }

                if (cachedBasementCallFound) {
                    foreach (BusinessEntityProperty targetProperty in properties) {
                    }
                }
            }

            return targetPropertiesWithoutCaching;
        }

        /// <summary>
        /// Evaluates each property's runtime flags from its mapping and the current values. A first
        /// pass collects properties whose HideFromUI or ReadOnly expressions refer to other
        /// properties. The second evaluates label text, visibility, read-only, add, list and search
        /// flags, required state, lookup dependencies and recalculation links, and records on each
        /// property which others depend on it.
        /// </summary>
        public void PrepareRuntimeValues() {
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);
            ValueEvaluator valueEvaluator = null;

            List<BusinessEntityProperty> propertyTargetsForHideFromUIProperty = new List<BusinessEntityProperty>();
            List<BusinessEntityProperty> propertyTargetsForReadOnlyProperty = new List<BusinessEntityProperty>();

            foreach (BusinessEntityProperty property in properties) {
                // Dependency lists are cleared so that repeated runs do not duplicate names.
                property.HideFromUITargetPropertyNames.Clear();
                property.ReadOnlyTargetPropertyNames.Clear();

                // Evaluate flags, where certain basementcall flags reference other business entity properties

                if (property.Mapping.HideFromUIBasementCall != null) {
                    if (property.Mapping.HideFromUIBasementCall.BasementCall.Contains("BusinessEntityProperty:")) {
                        propertyTargetsForHideFromUIProperty.Add(property);
                    }
                } else if (property.Mapping.HideFromUIFunction.Contains("BusinessEntityProperty:")) {
                    propertyTargetsForHideFromUIProperty.Add(property);
                }

                if (property.Mapping.Input != null) {
                    if (property.Mapping.Input.ReadOnlyBasementCall != null) {
                        if (property.Mapping.Input.ReadOnlyBasementCall.BasementCall.Contains("BusinessEntityProperty:")) {
                            propertyTargetsForReadOnlyProperty.Add(property);
                        }
                    } else if (property.Mapping.Input.ReadOnlyFunction.Contains("BusinessEntityProperty:")) {
                            propertyTargetsForReadOnlyProperty.Add(property);
                    }
                }
            }

            foreach (BusinessEntityProperty property in properties) {

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - LabelText: ");
                // A null result keeps the configured label text.
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.Label.LabelTextBasementCall, property.Mapping.Label.Domain, property.Mapping.Label.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.Label.LabelTextFunction, property.Mapping.Label.Domain, property.Mapping.Label.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        if (valueEvaluator.Value != null)
                            property.Mapping.Label.LabelText = (string)valueEvaluator.Value;

                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                }

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - HideFromUi: ");
                // HideFromUI must be evaluated to provide "closed-of" behaviour for sensitive (PII) columns in export etc etc
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.HideFromUIBasementCall, property.Mapping.Domain, property.Mapping.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.HideFromUIFunction, property.Mapping.Domain, property.Mapping.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        // The evaluated result must be a boolean; HideFromUI then gates the list
                        // and search flags below.
                        property.HideFromUI = (bool)valueEvaluator.Value;
                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                } else {
                    // Without an expression the mapping's static flag applies.
                    property.HideFromUI = property.Mapping.HideFromUI;
                }

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - ControlStyleApplicable: ");
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.Label.ControlStyleValidatorBasementCall, property.Mapping.Domain, property.Mapping.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.Label.ControlStyleValidatorFunction, property.Mapping.Domain, property.Mapping.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        property.ControlStyleApplicable = (bool)valueEvaluator.Value;
                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                } else {
                    // Without a validator, the control style applies.
                    property.ControlStyleApplicable = true;
                }

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - ReadOnly: ");
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ReadOnlyBasementCall, property.Mapping.Input.Domain, property.Mapping.Input.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ReadOnlyFunction, property.Mapping.Input.Domain, property.Mapping.Input.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        // ReadOnly is also read by EnforceSettings on update, where read-only
                        // properties accept OnUpdate sources.
                        property.ReadOnly = (bool)valueEvaluator.Value;
                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                } else {
                    property.ReadOnly = property.Mapping.Input.ReadOnly;
                }

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - ShowOnAddNew: ");
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ShowOnAddNewBasementCall, property.Mapping.Input.Domain, property.Mapping.Input.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ShowOnAddNewFunction, property.Mapping.Input.Domain, property.Mapping.Input.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        property.ShowOnAddNew = (bool)valueEvaluator.Value;
                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                } else {
                    property.ShowOnAddNew = property.Mapping.Input.ShowOnAddNew;
                }

                valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - ShowOnAddLink: ");
                if (valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ShowOnAddLinkBasementCall, property.Mapping.Input.Domain, property.Mapping.Input.Identifier) ||
                    valueEvaluator.EvaluateBasementCall(property.Mapping.Input.ShowOnAddLinkFunction, property.Mapping.Input.Domain, property.Mapping.Input.Identifier)) {

                    if (valueEvaluator.Errors.Count == 0) {
                        property.ShowOnAddLink = (bool)valueEvaluator.Value;
                    } else {
                        errors.AddRange(valueEvaluator.Errors);
                    }
                } else {
                    property.ShowOnAddLink = property.Mapping.Input.ShowOnAddLink;
                }

                // Required when the base input control, the base mapping or the input mapping
                // requires it, or when a RequiredField validator is configured.
                property.Required = property.Mapping.Base.InputControl.Required || property.Mapping.Base.Required || property.Mapping.Input.Required;

                if (!property.Required) {
                    if (property.Mapping.Validators != null) {
                        if (property.Mapping.Validators.RequiredField) {
                            property.Required = true;
                        }
                    }
                }

                if (property.Mapping.List != null) {
                    // A statically hidden property without an active HideFromUI method is dropped
                    // from the list without any expression being evaluated.
                    if (property.Mapping.HideFromUI && (property.Mapping.HideFromUIMethod == null || !property.Mapping.HideFromUIMethod.IsActive)) {
                        property.ListColumnField = false;
                    } else {
                        valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - ListColumnField: ");

                        if (valueEvaluator.EvaluateBasementCall(property.Mapping.List.ListColumnFieldBasementCall, property.Mapping.List.Domain, property.Mapping.List.Identifier) ||
                            valueEvaluator.EvaluateBasementCall(property.Mapping.List.ListColumnFieldFunction, property.Mapping.List.Domain, property.Mapping.List.Identifier)) {

                            if (valueEvaluator.Errors.Count == 0) {
                                property.ListColumnField = (bool)valueEvaluator.Value;
                            } else {
                                errors.AddRange(valueEvaluator.Errors);
                            }
                        } else {
                            property.ListColumnField = property.Mapping.List.ListColumnField;
                        }
                    }
                }  else {
                    property.ListColumnField = false;
                }

                if (property.Mapping.Search != null) {
                    // HideFromUI, evaluated just above, rules out searching.
                    if (property.HideFromUI) {
                        property.SearchField = false;
                    } else {
                        valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "PrepareRuntimeValues - SearchField: ");

                        if (valueEvaluator.EvaluateBasementCall(property.Mapping.Search.SearchFieldBasementCall, property.Mapping.Search.Domain, property.Mapping.Search.Identifier) ||
                            valueEvaluator.EvaluateBasementCall(property.Mapping.Search.SearchFieldFunction, property.Mapping.Search.Domain, property.Mapping.Search.Identifier)) {

                            if (valueEvaluator.Errors.Count == 0) {
                                property.SearchField = (bool)valueEvaluator.Value;
                            } else {
                                errors.AddRange(valueEvaluator.Errors);
                            }
                        } else {
                            property.SearchField = property.Mapping.Search.SearchField;
                        }
                    }
                } else {
                    property.SearchField = false;
                }

                if (property.Mapping.Input.LookUp != null) {
                    if (property.Mapping.Input.LookUp.LookUpDomainBase != null) {
                        if (property.Mapping.Input.LookUp.LookUpDomainBase.QueryExtensions != null) {
                            foreach (LookUpQueryExtensionsWhereAppend append in property.Mapping.Input.LookUp.LookUpDomainBase.QueryExtensions.Where.Appends) {
                                // A lookup filtered by another property links the two: with an
                                // append "BusinessEntityProperty:Address.Country" on City, Country
                                // becomes master and City slave.
                                if (append.FieldValueFunction.StartsWith("BusinessEntityProperty:")) {
                                    string targetPropertyName = append.FieldValueFunction.Replace("BusinessEntityProperty:", "");
                                    BusinessEntityProperty targetProperty = FindBusinessEntityProperty(targetPropertyName);

                                    if (targetProperty != null) {
                                        targetProperty.LookupMasterField = true;
                                        property.LookupSlaveField = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (property.Mapping.Input != null) {
                    // Naming any trigger property makes this property a recalculation target.
                    if (property.Mapping.Input.RecalculationTriggerProperty.Length > 0) {
                        property.RecalculationTargetField = true;
                    }
                }

                if (property.Mapping.Input != null) {
                    if (property.Mapping.Input.RecalculationTriggerProperty.Length > 0) {
                        // Trigger names are separated by ';' and resolved with Property, qualified
                        // or not; names not found are ignored.
                        string[] triggerPropertyNames = property.Mapping.Input.RecalculationTriggerProperty.Split(';');

                        foreach (string propertyName in triggerPropertyNames) {
                            BusinessEntityProperty bep = Property(propertyName);
                            if (bep != null) {
                                bep.RecalculationTriggerField = true;
                            }
                        }
                    }
                }


                // The property's own visibility depends on other properties.
                if (property.Mapping.HideFromUIBasementCall != null) {
                    if (property.Mapping.HideFromUIBasementCall.BasementCall.Contains("BusinessEntityProperty:")) {
                        property.HideFromUITargetField = true;
                    }
                } else if (property.Mapping.HideFromUIFunction.Contains("BusinessEntityProperty:")) {
                    property.HideFromUITargetField = true;
                }

                // Reverse link: if Discount's HideFromUI expression mentions
                // "BusinessEntityProperty:Order.Type", then Order.Type receives "Order.Discount"
                // in its HideFromUITargetPropertyNames.
                string fullyQualifiedPropertyName = "BusinessEntityProperty:" + property.Mapping.Base.BaseEntityName + "." + property.Mapping.PropertyName;
                foreach (BusinessEntityProperty definesHideFromUITargetProperty in propertyTargetsForHideFromUIProperty) {
                    if (definesHideFromUITargetProperty.Mapping.HideFromUIBasementCall != null) {
                        if (definesHideFromUITargetProperty.Mapping.HideFromUIBasementCall.BasementCall.Contains(fullyQualifiedPropertyName)) {
                            property.HideFromUITargetPropertyNames.Add(definesHideFromUITargetProperty.Mapping.Base.BaseEntityName + "." + definesHideFromUITargetProperty.Mapping.PropertyName);
                        }
                    } else if (definesHideFromUITargetProperty.Mapping.HideFromUIFunction.Contains(fullyQualifiedPropertyName)) {
                        property.HideFromUITargetPropertyNames.Add(definesHideFromUITargetProperty.Mapping.Base.BaseEntityName + "." + definesHideFromUITargetProperty.Mapping.PropertyName);
                    }
                }

                if (property.Mapping.Input != null) {
                    if (property.Mapping.Input.ReadOnlyBasementCall != null) {
                        if (property.Mapping.Input.ReadOnlyBasementCall.BasementCall.Contains("BusinessEntityProperty:")) {
                            // The property's own read-only state depends on other properties.
                            property.ReadOnlyTargetField = true;
                        }
                    } else if (property.Mapping.Input.ReadOnlyFunction.Contains("BusinessEntityProperty:")) {
                        property.ReadOnlyTargetField = true;
                    }
                }

                // ReadOnly dependents are recorded the same way in ReadOnlyTargetPropertyNames.
                fullyQualifiedPropertyName = "BusinessEntityProperty:" + property.Mapping.Base.BaseEntityName + "." + property.Mapping.PropertyName;
                foreach (BusinessEntityProperty definesReadOnlyTargetProperty in propertyTargetsForReadOnlyProperty) {
                    if (definesReadOnlyTargetProperty.Mapping.Input != null) {
                        if (definesReadOnlyTargetProperty.Mapping.Input.ReadOnlyBasementCall != null) {
                            if (definesReadOnlyTargetProperty.Mapping.Input.ReadOnlyBasementCall.BasementCall.Contains(fullyQualifiedPropertyName)) {
                                property.ReadOnlyTargetPropertyNames.Add(definesReadOnlyTargetProperty.Mapping.Base.BaseEntityName + "." + definesReadOnlyTargetProperty.Mapping.PropertyName);
                            }
                        } else if (definesReadOnlyTargetProperty.Mapping.Input.ReadOnlyFunction.Contains(fullyQualifiedPropertyName)) {
                            property.ReadOnlyTargetPropertyNames.Add(definesReadOnlyTargetProperty.Mapping.Base.BaseEntityName + "." + definesReadOnlyTargetProperty.Mapping.PropertyName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates each validation parameter's configured value into the runtime Value that
        /// PreValidateMethods compares against. It tries a basement call, a basement expression, a
        /// business entity property and a security property before using the text literally.
        /// Results are reset to failed, and on evaluator errors a parameter keeps its previous
        /// value.
        /// </summary>
        private void PrepareRuntimeMethods() {
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this);
            ValueEvaluator valueEvaluator = null;

            foreach (BusinessEntityRuntimeMethod method in Methods) {
                foreach (BusinessEntityRuntimeValidation validation in method.PreValidation.Validations) {
                    validation.PreValidationResult = false;

                    foreach (BusinessEntityRuntimeValidationParameter parameter in validation.Parameters) {
                        valueEvaluator = new ValueEvaluator(valueEvaluatorContext, "BusinessEntity.RuntimeValidationParameter: ");

                        object evaluatedValue = null;
                        if (valueEvaluator.EvaluateBasementCall(parameter.Configuration.ValueBasementCall, parameter.Configuration.Domain, parameter.Configuration.Identifier) ||
                        valueEvaluator.EvaluateBasementCall(parameter.Configuration.Value, parameter.Configuration.Domain, parameter.Configuration.Identifier) ||
                        valueEvaluator.EvaluateBusinessEntityProperty(parameter.Configuration.Value) ||
                        valueEvaluator.EvaluateSecurityProperty(parameter.Configuration.Value)) {

                            evaluatedValue = valueEvaluator.Value;

                        } else {
                            evaluatedValue = parameter.Configuration.Value;
                        }

                        if (valueEvaluator.Errors.Count == 0) {
                            parameter.Value = evaluatedValue;
                        } else {
                            errors.AddRange(valueEvaluator.Errors);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each search URL against this entity's current values.
        /// </summary>
        private void PrepareRuntimeSearches() {
            foreach (BusinessEntityRuntimeSearch search in searches) {
                search.NavigateURL.ApplyBusinessEntity(this);
            }
        }
    }
}
