/*
 * Turns a configured expression string into a value, chosen by its prefix: a basement call run
 * through a cache, a property of the current business entity, a session security property, a
 * literal constant, or the raw text itself. Each Evaluate method checks for its own prefix and
 * returns false when the expression is not its kind, so a caller can try them in turn. True means
 * the expression was handled, even if errors were recorded. The outcome is held in the value,
 * errors and evaluated fields, which build up until Reset is called. All lookups draw on the
 * ValueEvaluatorContext passed in at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Silver.Security;
using Silver.Configuration;
using Silver.Basement;
using Silver.Core;

namespace Silver.BusinessEntities
{
   public class ValueEvaluator
   {
      private ValueEvaluatorContext context = null;

      private BusinessEntityProperty businessEntityProperty = null;      
      private bool evaluated = false;
      private object value = null;
      private Errors errors = new Errors();
      /// <summary>
      /// Put in front of every error message this instance adds. Reset clears it back to empty.
      /// </summary>
      private string errorPrefix = "";

      public static readonly string PREFIX_BASEMENTCALL = "BasementCall:";
      public static readonly string PREFIX_BASEMENT = "Basement:";
      public static readonly string PREFIX_BUSINESSENTITY = "BusinessEntity:";
      private static readonly string PREFIX_BUSINESSENTITYPROPERTY = "BusinessEntityProperty:";
      public static readonly string PREFIX_SECURITYPROPERTY = "SilverSession.";
      public static readonly string PREFIX_CONSTANT = "Constant:";

      public ValueEvaluator(ValueEvaluatorContext context)
      {
         this.context = context;
      }
      public ValueEvaluator(ValueEvaluatorContext context, String errorPrefix)
      {
         this.context = context;
         this.errorPrefix = errorPrefix;
      }

      /// <summary>
      /// Clears the outcome of a previous evaluation so one instance can be reused. The error
      /// prefix is also cleared and must be set again if needed.
      /// </summary>
      public void Reset()
      {
         evaluated = false;
         businessEntityProperty = null;
         value = null;
         errors.Clear();
         errorPrefix = "";
      }

      /// <summary>
      /// Resolves a configured basement call. Persistent calls are first looked up by name in the
      /// session's persistent cache. On a miss, the call is evaluated and the result is stored back
      /// under that name.
      /// </summary>
      public bool EvaluateBasementCall(BasementCallConfiguration basementCall, String basementDomain, String basementIdentifier)
      {
         bool result = false;
         SilverBasementCallCacheItem cachedBasementCall = null;

         if (basementCall != null)
         {
            // A cache hit returns true straight away with the cached value and errors, without
            // running the call.
            if (context.PersistentBasementCallCache != null && basementCall.KeepPersistent)
            {
               cachedBasementCall = context.PersistentBasementCallCache.GetBasementCallCacheItem(basementCall.Name);

               if(cachedBasementCall != null)
               {
                  // basementCall was persistent and found in cache, eval done
                  value = cachedBasementCall.Value;
                  errors.AddRange(cachedBasementCall.Errors);
                  return true;
               }
            }

            // basementCall not found in cache, eval basementcall for value
            if (cachedBasementCall == null)
            {
               // The override domain and identifier are used only when both are non-empty.
               // Otherwise both come from the configuration.
               if (basementDomain.Length > 0 && basementIdentifier.Length > 0)
                  result = EvaluateBasementCall(basementCall.BasementCall, basementDomain, basementIdentifier);
               else
                  result = EvaluateBasementCall(basementCall.BasementCall, basementCall.BasementDomain, basementCall.BasementDomainIdentifier);

               // add to persistent basementcall cache if necessary
               if (context.PersistentBasementCallCache != null && basementCall.KeepPersistent && errors.Count == 0)
               {
                  cachedBasementCall = new SilverBasementCallCacheItem();
                  cachedBasementCall.Name = basementCall.Name;
                  cachedBasementCall.Query = basementCall.BasementCall;
                  cachedBasementCall.Value = value;
                  cachedBasementCall.Valid = cachedBasementCall.Errors.Count == 0;

                  // Removing any item with the same name before adding keeps at most one entry per
                  // name from this path.
                  context.PersistentBasementCallCache.GetBasementCallCacheItems().RemoveAll(p => p.Name == cachedBasementCall.Name);
                  context.PersistentBasementCallCache.GetBasementCallCacheItems().Add(cachedBasementCall);
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Runs a "Basement:" or "BasementCall:" expression. Returns false only for other prefixes or
      /// when an exception is caught, in which case the message is recorded as an error. Otherwise
      /// it returns true, with the value or the errors set.
      /// </summary>
      public bool EvaluateBasementCall(String basementCall, String basementDomain, String basementIdentifier)
      {
         if (basementCall.StartsWith(PREFIX_BASEMENT) || basementCall.StartsWith(PREFIX_BASEMENTCALL))
         {
            String domain = "";
            String identifier = "";
            object basementCallValue = null;

            try
            {
               SilverBasementCallCache basementCallCache = GetBasementCallCache(context, basementCall);

               domain = basementDomain;
               identifier = basementIdentifier;

               // Domain and identifier fall back to the context separately, so an empty identifier
               // alone takes the context's identifier while the given domain is kept.
               if (domain.Length == 0)
                  domain = context.Domain;
               if (identifier.Length == 0)
                  identifier = context.Identifier;

               // With a business entity, the entity-aware overload is used. Otherwise the token
               // provider and data object cache controller stand in for it.
               if (context.BusinessEntity != null)
               {
                  basementCallValue = basementCallCache.GetValue(basementCall, context.ApplicationDocument, context.SecurityProperties, context.BusinessEntity, domain, identifier, context.SolutionName);
               }
               else
               {
                  basementCallValue = basementCallCache.GetValue(basementCall, context.ApplicationDocument, context.SecurityProperties, context.UserAccessTokenProvider, context.DataObjectCacheController, domain, identifier, context.SolutionName);
               }

               // The result is read back from the cache item whose Query matches the full
               // expression text. No matching item is reported as an execution error.
               SilverBasementCallCacheItem basementCallResult = basementCallCache.Find(p => p.Query == basementCall);
               if(basementCallResult != null)
               {
                  // A valid item with errors passes on its errors and leaves the value unchanged.
                  if (basementCallResult.Valid)
                  {
                     if (basementCallResult.Errors.Count == 0)
                     {
                        value = basementCallResult.Value;
                     }
                     else
                     {
                        foreach (Error err in basementCallResult.Errors)
                        {
                           errors.Add(err);
                        }
                     }
                  }
                  else
                  {
                     errors.Add(new Error(errorPrefix + "Invalid basement call [" + basementCall + "]"));
                     foreach (Error err in basementCallResult.Errors)
                     {
                        errors.Add(err);
                     }
                  }
               }
               else
               {
                  errors.Add(new Error(errorPrefix + "Error executing basement call [" + basementCall + "]"));
               }
               evaluated = true;
               return true;
            }
            catch (Exception ex)
            {
               errors.Add(new Error(errorPrefix + "Exception: " + ex.Message));
            }
         }
         return false;
      }

      /// <summary>
      /// Looks up a property of the context's business entity. A missing entity or property is
      /// recorded as an error, but the method still returns true because the expression was of this
      /// kind.
      /// </summary>
      public bool EvaluateBusinessEntityProperty(String expression)
      {
         businessEntityProperty = null;
         if (expression.StartsWith(PREFIX_BUSINESSENTITY) || expression.StartsWith(PREFIX_BUSINESSENTITYPROPERTY))
         {
            if (context.BusinessEntity != null)
            {
               // Replace removes every occurrence, not just a leading one. "BusinessEntity:Name"
               // and "BusinessEntityProperty:Name" both become "Name".
               String propertyName = expression.Replace(PREFIX_BUSINESSENTITY, "");
               propertyName = propertyName.Replace(PREFIX_BUSINESSENTITYPROPERTY, "");
               businessEntityProperty = context.BusinessEntity.FindBusinessEntityProperty(propertyName);
               if (businessEntityProperty != null)
               {
                  value = businessEntityProperty.Value;
               }
               else
               {
                  errors.Add(new Error(errorPrefix + "Property [" + propertyName + "] not found"));
               }
            }
            else
            {
               errors.Add(new Error(errorPrefix + "ValueEvaluatorContext.BusinessEntity not set"));
            }
            evaluated = true;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Empty security values are allowed by default.
      /// </summary>
      public bool EvaluateSecurityProperty(String expression)
      {
         return EvaluateSecurityProperty(expression, true);
      }

      /// <summary>
      /// Reads a session security property by its mapped name, for example "SilverSession.UserId"
      /// looks up "UserId".
      /// </summary>
      public bool EvaluateSecurityProperty(String expression, bool allowEmptyValue)
      {
         if (expression.StartsWith(PREFIX_SECURITYPROPERTY))
         {
            if (context.SecurityProperties != null)
            {
               string propertyName = expression.Replace(PREFIX_SECURITYPROPERTY, "");
               BusinessEntityProperty securityProperty = context.SecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
               if (securityProperty != null)
               {
                  // An empty value is an error only when allowEmptyValue is false.
                  if (securityProperty.ValueToString.Length > 0 | allowEmptyValue)
                  {
                     value = securityProperty.Value;
                  }
                  else
                  {
                     errors.Add(new Error(errorPrefix + "Permission not granted due to insufficient securitycontext"));
                  }
               }
               else
               {
                  // An unknown property name is not an error here. It yields a null value.
                  value = null;
               }
            }
            else
            {
               errors.Add(new Error(errorPrefix + "ValueEvaluatorContext.SecurityProperties not set"));
            }

            evaluated = true;
            return true;
         }
      
         return false;
      }

		/// <summary>
		/// "Constant:42" yields the string "42", untyped.
		/// </summary>
		public bool EvaluateConstant(String expression)
      {
         if (expression.StartsWith(PREFIX_CONSTANT))
         {
            value = expression.Replace(PREFIX_CONSTANT, "");
            evaluated = true;
            return true;
         }
			return false;
		}

      /// <summary>
      /// Same as the plain form, but the text is converted through the property's TryParse. Text
      /// that does not parse is recorded as an error and the value is left unchanged.
      /// </summary>
      public bool EvaluateConstant(String expression, BusinessEntityProperty property)
      {
         if (expression.StartsWith(PREFIX_CONSTANT))
         {
            object parsedValue;
            if (property.TryParse(expression.Replace(PREFIX_CONSTANT, ""), out parsedValue))
            {
               value = parsedValue;
            }
            else
            {
               errors.Add(new Error(errorPrefix + "Evaluated constant value not of expected type"));
            }
            evaluated = true;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Handles only text with no known prefix that is not blank, storing it as is.
      /// </summary>
      public bool EvaluateRemainder(String expression)
      {
         if (ValueType(expression) == ValueEvaluatorType.Unknown)
         {
            value = expression;
            evaluated = true;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Like EvaluateRemainder, but parsed to the property's type. Text that fails to parse leaves
      /// the value unchanged and records an error.
      /// </summary>
      public bool EvaluateRemainder(String expression, BusinessEntityProperty property)
      {
         if (ValueType(expression) == ValueEvaluatorType.Unknown)
         {
            object parsedValue;
            if (property.TryParse(expression, out parsedValue))
            {
               value = parsedValue;
            }
            else
            {
               errors.Add(new Error(errorPrefix + "Evaluated constant value not of expected type"));
            }
            evaluated = true;
            return true;
         }
         return false;
      }

      public BusinessEntityProperty BusinessEntityProperty
      {
         get
         {
            return businessEntityProperty;
         }
      }

      public object Value
      {
         get
         {
            return value;
         }
      }

      /// <summary>
      /// Null becomes an empty string.
      /// </summary>
      public string ValueToString
      {
         get
         {
            if (value == null)
               return "";
            return value.ToString();
         }
      }

      public bool Evaluated
      {
         get
         {
            return evaluated;
         }
         set
         {
            evaluated = value;
         }
      }

      public Errors Errors
      {
         get
         {
            return errors;
         }
      }

      public String ErrorPrefix
      {
         get
         {
            return errorPrefix;
         }
         set
         {
            errorPrefix = value;
         }
      }

      /// <summary>
      /// Classifies by prefix. Text with no prefix is Unknown unless it is empty or only
      /// whitespace, which gives None.
      /// </summary>
      public static ValueEvaluatorType ValueType(String value)
      {
         if (value.StartsWith(PREFIX_BASEMENTCALL))
            return ValueEvaluatorType.BasementCall;
         else if (value.StartsWith(PREFIX_BASEMENT))
            return ValueEvaluatorType.Basement;
         else if (value.StartsWith(PREFIX_BUSINESSENTITY))
            return ValueEvaluatorType.BusinessEntityProperty;
         else if (value.StartsWith(PREFIX_BUSINESSENTITYPROPERTY))
            return ValueEvaluatorType.BusinessEntityProperty;
         else if (value.StartsWith(PREFIX_SECURITYPROPERTY))
            return ValueEvaluatorType.SecurityProperty;
         else if (value.StartsWith(PREFIX_CONSTANT))
            return ValueEvaluatorType.Constant;
         else if (value.Trim().Length > 0)
            return ValueEvaluatorType.Unknown;
         return ValueEvaluatorType.None;
      }

      /// <summary>
      /// Picks the cache a basement call is evaluated in. With a business entity, calls that
      /// mention "BusinessEntityProperty:" use that entity's own cache and others use its global
      /// cache, falling back to the context cache if the chosen one is null.
      /// </summary>
      private SilverBasementCallCache GetBasementCallCache(ValueEvaluatorContext context, string basementCall)
      {
         SilverBasementCallCache basementCallCache;
         if (context.BusinessEntity != null)
         {
            if (basementCall.Contains(PREFIX_BUSINESSENTITYPROPERTY))
            {
               basementCallCache = context.BusinessEntity.EntityBasementCallCache;
            }
            else
            {
               basementCallCache = context.BusinessEntity.GlobalBasementCallCache;
            }
            if (basementCallCache == null)
            {
               basementCallCache = context.BasementCallCache;
            }
         }
         else
         {
            basementCallCache = context.BasementCallCache;
            // Without an entity, the context cache is cleared before an entity-dependent call, so
            // results left from earlier calls are not reused.
            if (basementCall.Contains(PREFIX_BUSINESSENTITYPROPERTY))
            {
               context.BasementCallCache.Clear();
            }
         }
         return basementCallCache;
      }
   }
}
