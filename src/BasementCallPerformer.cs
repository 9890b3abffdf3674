/*
 * Runs configured "basement" calls: it fills in placeholders in a call's parameters, converts them
 * to typed values, then loads the named assembly and invokes the named method by reflection.
 * Placeholders take their values from two sources. "SilverSession." names are looked up in the
 * security properties, and "BusinessEntityProperty:" names in the business entity's own
 * properties. Before invoking, the context held in the fields is copied onto the created caller
 * object: solution, domain, settings document, token provider and cache controller. Problems from
 * every stage go into one shared Errors list instead of being thrown. PerformCalls applies this to
 * a BusinessControllerConfiguration by replacing its UiName with the call's result.
 */
using Silver.Basement;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

using Silver.Cache;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Holds the context for one or more basement calls; every call made through one instance
    /// shares its fields and its error list.
    /// </summary>
    public class BasementCallPerformer
    {
        /// <summary>
        /// Settings document handed to each created caller as its ApplicationDocument.
        /// </summary>
        private XmlDocument settingsDoc;
        /// <summary>
        /// Source for "SilverSession." placeholders and for the TemplateID and PublisherID values;
        /// when null, session placeholders are not resolved.
        /// </summary>
        private BusinessEntityProperties securityProperties;
        /// <summary>
        /// Source for "BusinessEntityProperty:" placeholders; it is only set by the first
        /// parameterised constructor.
        /// </summary>
        private IBusinessEntity businessEntity;
        /// <summary>
        /// Passed to each created caller as its SolutionName; it can be changed through the
        /// SolutionName property between calls.
        /// </summary>
        private string solutionName = "";
        /// <summary>
        /// Kept as the empty string when a constructor receives null, so callers always get a
        /// non-null Domain from this class.
        /// </summary>
        private string domain = "";
        private string domainIdentifier = "";

        /// <summary>
        /// Shared error list. GetBasementCallValue both adds to it and compares its count to decide
        /// whether to invoke. Nothing in this class clears it, so it keeps growing across calls and
        /// is exposed through Errors.
        /// </summary>
        private Errors errors = new Errors();

        /// <summary>
        /// Handed to each created caller as is; the constructors fill it from the entity or from an
        /// argument.
        /// </summary>
        private IUserAccessTokenProvider userAccessTokenProvider = null;
        private IWebClientExceptionHandler webClientExceptionHandler = null;

        /// <summary>
        /// Handed to each created caller as its DataObjectCacheController.
        /// </summary>
        private SilverDataObjectCacheController dataObjectCacheController = null;

        /// <summary>
        /// Leaves every field at its default. With no security properties, session placeholders
        /// stay unresolved, and with no entity, entity placeholders add errors. SolutionName can be
        /// set afterwards.
        /// </summary>
        public BasementCallPerformer()
        {

        }
        /// <summary>
        /// Takes the token provider and cache controller from the business entity; with a null
        /// entity both stay null. Null domain values keep the empty default, but solutionName is
        /// stored exactly as given, null included.
        /// </summary>
        public BasementCallPerformer(XmlDocument settingsDoc, BusinessEntityProperties securityProperties, IBusinessEntity businessEntity, string domain, string domainIdentifier, string solutionName)
        {
            if (domain != null) this.domain = domain;
            if (domainIdentifier != null) this.domainIdentifier = domainIdentifier;
            this.settingsDoc = settingsDoc;
            this.securityProperties = securityProperties;
            this.solutionName = solutionName;
            this.businessEntity = businessEntity;
            if (businessEntity != null)
            {
                this.userAccessTokenProvider = businessEntity.UserAccessTokenProvider;
                this.dataObjectCacheController = businessEntity.DataObjectCacheController;
            }
        }
        /// <summary>
        /// Same setup for use without a business entity: the provider and cache controller are
        /// passed in directly. Because businessEntity is null, any "BusinessEntityProperty:"
        /// placeholder fails with a nullreference error, while "SilverSession." placeholders still
        /// resolve.
        /// </summary>
        public BasementCallPerformer(XmlDocument settingsDoc, BusinessEntityProperties securityProperties, IUserAccessTokenProvider userAccessTokenProvider, SilverDataObjectCacheController dataObjectCacheController, string domain, string domainIdentifier, string solutionName)
        {
            if (domain != null) this.domain = domain;
            if (domainIdentifier != null) this.domainIdentifier = domainIdentifier;
            this.settingsDoc = settingsDoc;
            this.securityProperties = securityProperties;
            this.solutionName = solutionName;
            this.businessEntity = null;
            this.userAccessTokenProvider = userAccessTokenProvider;
            this.dataObjectCacheController = dataObjectCacheController;
        }

        /// <summary>
        /// Dispatches on the exact runtime type name, so any other type, subclasses included, is
        /// ignored without error; a null container throws from GetType.
        /// </summary>
        public void PerformCalls(object container)
        {
            switch (container.GetType().FullName)
            {
                case "Silver.Configuration.BusinessControllerConfiguration":
                    HandleSilverBusinessControllerConfigurationBasementCalls((BusinessControllerConfiguration)container);
                    break;
            }
        }
        public void EnforceBasementCalls(IBusinessEntity businessEntity)
        {
        }

        /// <summary>
        /// Resolves the placeholders in each parameter and converts the result into the matching
        /// TypedParameters slot. It then creates Silver.Basement.&lt;ClassName&gt; from the named
        /// assembly and invokes MethodName with those slots, returning the method's result. It
        /// returns null when invocation is skipped or fails, apart from the validator case at the
        /// end. The construction is changed in place: segment values, parameter values and data
        /// types are overwritten.
        /// </summary>
        public object GetBasementCallValue(BasementCallConstruction basementCall)
        {
            var parameterInd = 0; // to determine in which typedParameters slot to put the value
            object result = null;
            // Count of errors before this call; a higher count afterwards means this call's own
            // parameters or invocation failed.
            int earlierErrors = errors.Count;

            // Cleared only when a key-value segment names a session property that the security
            // properties lack; it also drives the validator result at the end.
            bool valid = true;

            try
            {
                foreach (BasementCallConstructionParameter basementCallConstructionParameter in basementCall.Parameters)
                {
                    string parm = "";
                    foreach (BasementCallConstructionParameterSegment segment in basementCallConstructionParameter.Segments)
                    {
                        // A key-value segment contributes "Key Operator Value" text to parm, and
                        // several segments are joined by ";". Any other segment replaces parm with
                        // a single value.
                        if (segment.Type == SegmentTypes.KeyValuePair)
                        {
                            if (segment.KeyValuePair != null)
                            {
                                // Only these two prefixes are treated as placeholders; any other
                                // value is copied as literal text in the else branch below.
                                if (segment.KeyValuePair.Value.ToString().StartsWith("SilverSession.") || segment.KeyValuePair.Value.ToString().StartsWith("BusinessEntityProperty:"))
                                {
                                    // Replace removes every occurrence, not only the prefix:
                                    // "SilverSession.UserID" gives the lookup name "UserID".
                                    string securityPropertyName = segment.KeyValuePair.Value.ToString().Replace("SilverSession.", "");

                                    // With null securityProperties this block is skipped, and the
                                    // next check fails as well, so the segment adds no text and no
                                    // error.
                                    if (segment.KeyValuePair.Value.ToString().StartsWith("SilverSession.") && securityProperties != null)
                                    {
                                        if (securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName) != null)
                                        {
                                            // The placeholder in the segment is overwritten with
                                            // the looked-up value. Running the same construction
                                            // again therefore sees the resolved value, not the
                                            // placeholder.
                                            segment.KeyValuePair.Value = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName).Value;
                                            // The data type is only filled while still null, so a
                                            // type set explicitly or by an earlier segment wins.
                                            if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName).Base.Mapping.DataType;
                                            if (parm.Length > 0) parm += ";";
                                            // Example: Key "Id", Operator "=", a looked-up value
                                            // of 42, then a literal segment "State=Open" give parm
                                            // "Id=42;State=Open".
                                            parm = parm + segment.KeyValuePair.Key + segment.KeyValuePair.Operator + segment.KeyValuePair.Value.ToString();
                                        }
                                        else
                                        {
                                            // A missing session key does not add an error here; it
                                            // blocks invocation through valid instead.
                                            valid = false;
                                        }
                                    }
                                    // This test reads the segment value again, after any session
                                    // lookup above has replaced it.
                                    if (segment.KeyValuePair.Value.ToString().StartsWith("BusinessEntityProperty:"))
                                    {
                                        if (businessEntity != null)
                                        {
                                            string targetValue = segment.KeyValuePair.Value.ToString().Replace("BusinessEntityProperty:", "");
                                            // The dot must follow at least one character:
                                            // "Order.Id" passes, while ".Id" and "Id" are
                                            // rejected.
                                            if (targetValue.IndexOf(".") > 0)
                                            {
                                                string baseEntityName = targetValue.Substring(0, targetValue.IndexOf("."));
                                                // The text is split at the first dot:
                                                // "Order.CustomerId" gives entity "Order" and
                                                // property "CustomerId", and "A.B.C" gives "A" and
                                                // "B.C".
                                                string baseEntityPropertyName = targetValue.Substring(targetValue.IndexOf(".") + 1, targetValue.Length - targetValue.IndexOf(".") - 1);
                                                // Matches are narrowed first by base property name
                                                // and then by base entity name. The first property
                                                // that has both is used.
                                                var matchingProperties = businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityPropertyName == baseEntityPropertyName);
                                                var property = matchingProperties.Find(p => p.Mapping.Base.BaseEntityName == baseEntityName);
                                                if (property != null)
                                                {
                                                    segment.KeyValuePair.Value = property.Value;
                                                    if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = property.Base.Mapping.DataType;
                                                    if (parm.Length > 0) parm += ";";
                                                    // Unlike the session branch, a null property value
                                                    // is allowed here and contributes an empty value
                                                    // after the operator.
                                                    parm = parm + segment.KeyValuePair.Key + segment.KeyValuePair.Operator + segment.KeyValuePair.Value?.ToString();
                                                }
                                                else
                                                {
                                                    // Each error added in this loop blocks invocation
                                                    // later, but the remaining segments and parameters
                                                    // are still processed.
                                                    errors.Add(new Error("Specified property [" + targetValue + "] not found"));
                                                }
                                            }
                                            else
                                            {
                                                errors.Add(new Error("Fully Qualified PropertyName expected"));
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Error("BusinessEntity nullreference"));
                                        }
                                    }
                                }
                                else
                                {
                                    // Literal pairs are appended unchanged, with the same ";"
                                    // separator.
                                    if (parm.Length > 0) parm += ";";
                                    parm = parm + segment.KeyValuePair.Key + segment.KeyValuePair.Operator + segment.KeyValuePair.Value.ToString();
                                }
                            }
                        }
                        else
                        {
                            // For each non-key-value segment, parm restarts from the parameter's
                            // own Value, so the last such segment decides the final text.
                            parm = basementCallConstructionParameter.Value.ToString();
                            if (segment.Value.ToString().StartsWith("SilverSession."))
                            {
                                string securityPropertyName = segment.Value.ToString().Replace("SilverSession.", "");
                                // When securityProperties is null there is no error, and parm
                                // keeps the raw parameter text, prefix included.
                                if (securityProperties != null)
                                {
                                    if (securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName) != null)
                                    {
                                        segment.Value = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName).Value;
                                        if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = securityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName).Base.Mapping.DataType;
                                        parm = segment.Value.ToString();
                                    }
                                    else
                                    {
                                        // Here a missing session property adds an error instead of
                                        // clearing valid, so the validator rule at the end does
                                        // not apply.
                                        errors.Add(new Error("SecurityProperty [" + securityPropertyName + "] not found."));
                                    }
                                }
                            }
                            if (segment.Value.ToString().StartsWith("BusinessEntityProperty:"))
                            {
                                if (businessEntity != null)
                                {
                                    string targetValue = segment.Value.ToString().Replace("BusinessEntityProperty:", "");
                                    if (targetValue.IndexOf(".") > 0)
                                    {
                                        string baseEntityName = targetValue.Substring(0, targetValue.IndexOf("."));
                                        // Same split as the key-value branch, written with the
                                        // length arithmetic reordered.
                                        string baseEntityPropertyName = targetValue.Substring(targetValue.IndexOf(".") + 1, targetValue.Length - 1 - targetValue.IndexOf("."));

                                        var matchingProperties = businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityPropertyName == baseEntityPropertyName);
                                        var property = matchingProperties.Find(p => p.Mapping.Base.BaseEntityName == baseEntityName);
                                        if (property != null)
                                        {
                                            segment.Value = property.Value;
                                            if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = property.Base.Mapping.DataType;
                                            // A null property value becomes empty text. The guid,
                                            // datetime, date and time conversions below turn empty
                                            // text into a null slot.
                                            if (segment.Value != null)
                                                parm = segment.Value.ToString();
                                            else
                                                parm = string.Empty;
                                        }
                                        else
                                        {
                                            errors.Add(new Error("Specified property [" + targetValue + "] not found"));
                                        }
                                    }
                                    else
                                    {
                                        errors.Add(new Error("Fully Qualified PropertyName expected"));
                                    }
                                }
                                else
                                {
                                    errors.Add(new Error("BusinessEntity nullreference " + segment.Value?.ToString()));
                                }
                            }
                        }
                    }
                    // The resolved text is written back to the parameter; the conversion below
                    // reads it from there.
                    basementCallConstructionParameter.Value = parm;
                    // An untyped parameter defaults to "string", so its text is passed unchanged.
                    if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = "string";

                    if (basementCallConstructionParameter.DataType != null)
                    {
                        // Type names match case-sensitively; "Int" or "GUID" fall through to
                        // default and pass as text.
                        switch (basementCallConstructionParameter.DataType)
                        {
                            case "int":
                                {
                                    int i = 0;
                                    // Text that does not parse adds no error, and the slot keeps
                                    // whatever it held before.
                                    if (int.TryParse(basementCallConstructionParameter.Value.ToString(), out i))
                                    {
                                        basementCall.TypedParameters[parameterInd] = i;
                                    }
                                    break;
                                }
                            case "boolean":
                                {
                                    // Only "true", in any casing, gives true; "yes", "1" or empty
                                    // text all give false.
                                    bool b = basementCallConstructionParameter.Value.ToString().ToLower() == "true";
                                    basementCall.TypedParameters[parameterInd] = b;
                                    break;
                                }
                            case "guid":
                                {
                                    try
                                    {
                                        // Empty text gives a null slot; malformed text adds an
                                        // error, which blocks invocation.
                                        if (basementCallConstructionParameter.Value != null && basementCallConstructionParameter.Value.ToString() != "")
                                        {
                                            Guid guid = new Guid(basementCallConstructionParameter.Value.ToString());
                                            basementCall.TypedParameters[parameterInd] = guid;
                                        }
                                        else
                                        {
                                            basementCall.TypedParameters[parameterInd] = null;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        errors.Add(new Error("Unable to parse value [" + basementCallConstructionParameter.Value?.ToString() + "] to guid: " + ex.Message));
                                    }
                                    break;
                                }
                            case "float":
                                {
                                    float f = 0;
                                    // float.TryParse uses the current culture, so the decimal
                                    // separator it accepts depends on the thread culture. On
                                    // failure the slot is left unchanged.
                                    if (float.TryParse(basementCallConstructionParameter.Value.ToString(), out f))
                                    {
                                        basementCall.TypedParameters[parameterInd] = f;
                                    }
                                    break;
                                }
                            case "datetime":
                                {
                                    try
                                    {
                                        DateTime? date = null;
                                        // Empty text gives a null slot; otherwise DateTime.Parse
                                        // reads the text with the current culture and throws on
                                        // bad input.
                                        if (basementCallConstructionParameter.Value.ToString().Length > 0)
                                        {
                                            date = DateTime.Parse(basementCallConstructionParameter.Value.ToString());
                                        }
                                        basementCall.TypedParameters[parameterInd] = date;
                                    }
                                    catch (Exception ex)
                                    {
                                        errors.Add(new Error("Unable to parse value [" + basementCallConstructionParameter.Value?.ToString() + "] to datetime: " + ex.Message));
                                    }
                                    break;
                                }
                            case "date":
                                {
                                    try
                                    {
                                        DateTime? date = null;
                                        if (basementCallConstructionParameter.Value.ToString().Length > 0)
                                        {
                                            // .Date keeps only the day: any time part in the text
                                            // is set to midnight.
                                            date = DateTime.Parse(basementCallConstructionParameter.Value.ToString()).Date;
                                        }
                                        basementCall.TypedParameters[parameterInd] = date;
                                    }
                                    catch (Exception ex)
                                    {
                                        errors.Add(new Error("Unable to parse value [" + basementCallConstructionParameter.Value?.ToString() + "] to date: " + ex.Message));
                                    }
                                    break;
                                }
                            case "time":
                                {
                                    try
                                    {
                                        DateTime? date = null;
                                        if (basementCallConstructionParameter.Value.ToString().Length > 0)
                                        {
                                            // The full DateTime is stored. A time-only string such
                                            // as "14:30" is parsed by DateTime.Parse onto the
                                            // current date.
                                            date = DateTime.Parse(basementCallConstructionParameter.Value.ToString());
                                        }
                                        basementCall.TypedParameters[parameterInd] = date;
                                    }
                                    catch (Exception ex)
                                    {
                                        errors.Add(new Error("Unable to parse value [" + basementCallConstructionParameter.Value?.ToString() + "] to time: " + ex.Message));
                                    }
                                    break;
                                }
                            case "string":
                                {
                                    string s = basementCallConstructionParameter.Value.ToString();
                                    // Both the explicit "string" type and every unknown type name
                                    // pass the resolved text as is.
                                    basementCall.TypedParameters[parameterInd] = s;
                                    break;
                                }
                            default:
                                {
                                    string s = basementCallConstructionParameter.Value.ToString();
                                    basementCall.TypedParameters[parameterInd] = s;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        if (basementCallConstructionParameter.Value.ToString().StartsWith("SilverSession."))
                        {
                            if (securityProperties != null)
                            {
                                string targetedPropertyName = basementCallConstructionParameter.Value.ToString().Replace("SilverSession.", "");
                                BusinessEntityProperty entityProperty = securityProperties.Find(p => p.Mapping.PropertyName == targetedPropertyName);
                                if (entityProperty != null)
                                {
                                    if (basementCallConstructionParameter.DataType == null) basementCallConstructionParameter.DataType = entityProperty.Base.Mapping.DataType;
                                    switch (entityProperty.Mapping.DataType)
                                    {
                                        case "int":
                                            {
                                                int i = 0;
                                                if (int.TryParse(entityProperty.ValueToString, out i))
                                                {
                                                    basementCall.TypedParameters[parameterInd] = i;
                                                }
                                                break;
                                            }
                                        case "string":
                                            {
                                                string s = entityProperty.ValueToString;
                                                basementCall.TypedParameters[parameterInd] = s;
                                                break;
                                            }
                                        case "guid":
                                            {
                                                try
                                                {
                                                    Guid guid = new Guid(entityProperty.ValueToString);
                                                    basementCall.TypedParameters[parameterInd] = guid;
                                                }
                                                catch (Exception ex)
                                                {
                                                    errors.Add(new Error("Unable to parse value [" + entityProperty.ValueToString + "] to guid: " + ex.Message));
                                                }
                                                break;
                                            }
                                        case "datetime":
                                            {
                                                try
                                                {
                                                    DateTime? date = null;
                                                    if (entityProperty.ValueToString.Length > 0)
                                                    {
                                                        date = DateTime.Parse(entityProperty.ValueToString);
                                                    }
                                                    basementCall.TypedParameters[parameterInd] = date;
                                                }
                                                catch (Exception ex)
                                                {
                                                    errors.Add(new Error("Unable to parse value [" + entityProperty.ValueToString + "] to datetime: " + ex.Message));
                                                }
                                                break;
                                            }
                                        case "date":
                                            {
                                                try
                                                {
                                                    DateTime? date = null;
                                                    if (entityProperty.ValueToString.Length > 0)
                                                    {
                                                        date = DateTime.Parse(entityProperty.ValueToString).Date;
                                                    }
                                                    basementCall.TypedParameters[parameterInd] = date;
                                                }
                                                catch (Exception ex)
                                                {
                                                    errors.Add(new Error("Unable to parse value [" + entityProperty.ValueToString + "] to date: " + ex.Message));
                                                }
                                                break;
                                            }
                                        case "time":
                                            {
                                                try
                                                {
                                                    DateTime? date = null;
                                                    if (entityProperty.ValueToString.Length > 0)
                                                    {
                                                        date = DateTime.Parse(entityProperty.ValueToString);
                                                    }
                                                    basementCall.TypedParameters[parameterInd] = date;
                                                }
                                                catch (Exception ex)
                                                {
                                                    errors.Add(new Error("Unable to parse value [" + entityProperty.ValueToString + "] to time: " + ex.Message));
                                                }
                                                break;
                                            }
                                        case "boolean":
                                            {
                                                bool b = entityProperty.ValueToString.ToLower() == "true";
                                                basementCall.TypedParameters[parameterInd] = b;
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    errors.Add(new Error("Property " + targetedPropertyName + " is not part of SilverSession securityproperties collection"));
                                }
                            }
                            else
                            {
                                errors.Add(new Error("No SecurityContext provided. Access denied."));
                            }
                        }
                    }
                    // Increases once per parameter, whatever happened to it, so slot order always
                    // follows the order of Parameters.
                    parameterInd++;
                }
            }
            catch (Exception)
            {
                // Any exception in the loop, such as ToString on a null value or an index beyond
                // TypedParameters, ends the remaining parameters. This single error is recorded,
                // and it blocks invocation.
                errors.Add(new Error("Keywords in GetBasementCallValue"));
            }

            // Invocation runs only when this call added no errors and no session key was
            // missing; errors of earlier calls through this instance do not block it.
            if (errors.Count == earlierErrors & valid)
            {
                try
                {
                    // CodeBase is a URI, so its path is unescaped (for example "%20" becomes a
                    // space). The target assembly file is then looked for in the same directory as
                    // the running assembly.
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string path = Uri.UnescapeDataString(uri.Path);
                    // AssemblyName is used as a file name in that directory. LoadFrom throws when
                    // the file is absent, and that is reported through the catch below with the
                    // exception message.
                    Assembly CallerAssembly = Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), basementCall.AssemblyName));
                    if (CallerAssembly != null)
                    {
                        // The class must be in the Silver.Basement namespace and have a public
                        // parameterless constructor. CreateInstance returns null for an unknown
                        // type name.
                        object basementCaller = CallerAssembly.CreateInstance("Silver.Basement." + basementCall.ClassName);
                        if (basementCaller != null)
                        {
                            ((IBasementCaller)basementCaller).SolutionName = this.solutionName;
                            ((IBasementCaller)basementCaller).Domain = this.domain;
                            ((IBasementCaller)basementCaller).DomainIdentifier = this.domainIdentifier;
                            ((IBasementCaller)basementCaller).TemplateID = this.TemplateID;
                            ((IBasementCaller)basementCaller).PublisherID = this.PublisherID;
                            ((IBasementCaller)basementCaller).ApplicationDocument = this.settingsDoc;
                            ((IBasementCaller)basementCaller).UserAccessTokenProvider = userAccessTokenProvider;
                            ((IBasementCaller)basementCaller).WebClientExceptionHandler = webClientExceptionHandler;
                            ((IBasementCaller)basementCaller).DataObjectCacheController = dataObjectCacheController;

                            // The public method is looked up by name only. Several overloads with
                            // that name raise an ambiguity exception, and a missing name leaves
                            // methodInfo null; both end in the catch below.
                            MethodInfo methodInfo = CallerAssembly.GetType("Silver.Basement." + basementCall.ClassName).GetMethod(basementCall.MethodName);
                            // With no typed parameters, null is passed as the argument array.
                            if (basementCall.TypedParameters.Length > 0)
                            {
                                // An exception thrown inside the invoked method arrives wrapped by
                                // reflection. The message recorded below is then the wrapper's
                                // message, not the method's own.
                                result = methodInfo.Invoke(basementCaller, basementCall.TypedParameters);
                            }
                            else
                            {
                                result = methodInfo.Invoke(basementCaller, null);
                            }
                            // The caller's own errors are copied in after the call returns, so
                            // they count as errors of this instance.
                            foreach (var item in ((IBasementCaller)basementCaller).Errors)
                            {
                                errors.Add(item);
                            }
                        }
                        else
                        {
                            errors.Add(new Error("Can not instantiate basement class [" + basementCall.ClassName + "]"));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("Can not load assembly [" + basementCall.AssemblyName + "]"));
                    }
                }
                catch (Exception ex)
                {
                    // The cast to IBasementCaller is inside this try, so a class that does not
                    // implement it ends up here too.
                    errors.Add(new Error("Error during Basement call [" + basementCall.MethodName + "]: " + ex.Message));
                }
            }
            // When a session key was missing, invocation was skipped. A class whose name contains
            // "validator", in any casing, then returns false instead of null, so the check reads
            // as failed.
            if(!valid && basementCall.ClassName.ToLower().Contains("validator"))
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Treats the UiName text as a call construction and, when it is valid, replaces UiName
        /// with the call's result.
        /// </summary>
        private void HandleSilverBusinessControllerConfigurationBasementCalls(BusinessControllerConfiguration bcc)
        {
            BasementCallConstruction basementCall = new BasementCallConstruction(bcc.UiName);
            // Names that do not form a valid construction are left as they are, and no error is
            // recorded.
            if (basementCall.Valid)
            {
                // A call that gives no result leaves the name unchanged.
                bcc.UiName = GetBasementCallValue(basementCall)?.ToString() ?? bcc.UiName;
            }
        }


        /// <summary>
        /// Returns Guid.Empty when there are no security properties, the property is missing or
        /// null, or its text does not parse; TryParse sets id to Empty on failure. A stored Guid is
        /// used directly, and any other type is parsed from ValueToString.
        /// </summary>
        private Guid GetSecurityGuid(string propertyName)
        {
            Guid id = Guid.Empty;
            if (securityProperties != null)
            {
                BusinessEntityProperty property = securityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                if (property != null && property.Value != null)
                {
                    if (property.Value.GetType().FullName == "System.Guid")
                    {
                        id = (Guid)property.Value;
                    }
                    else
                    {
                        Guid.TryParse(property.ValueToString, out id);
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Read anew on each access, so each invocation gets the current security value.
        /// </summary>
        private Guid TemplateID { get { return GetSecurityGuid("TemplateID"); } }
        private Guid PublisherID { get { return GetSecurityGuid("PublisherID"); } }
        /// <summary>
        /// The same list instance that GetBasementCallValue fills. It holds errors from every call
        /// made through this object, not only the latest one.
        /// </summary>
        public Errors Errors
        {
            get
            {
                return this.errors;
            }
        }

        /// <summary>
        /// A value set here is passed to every caller created afterwards.
        /// </summary>
        public string SolutionName
        {
            get
            {
                return this.solutionName;
            }
            set
            {
                this.solutionName = value;
            }
        }
    }
}
