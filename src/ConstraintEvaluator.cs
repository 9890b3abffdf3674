/*
 * Checks a business entity against a list of constraints and reports whether all of them hold. For
 * each constraint, Evaluate resolves a left operand from the name parameter and a right operand
 * from the value parameter, using a literal, an entity property or a security property. It may
 * then let a ValueEvaluator replace the right operand, and passes both to EvaluateCondition.
 * EvaluateCondition converts both operands to the constraint's data type through ConvertToType and
 * compares them with the named operator. Evaluation stops at the first failing constraint. Each
 * call clears the shared Errors collection and writes resolved values back into the constraint
 * objects.
 */
using System;
using System.Collections.Generic;
using Silver.Configuration;
using Silver.Core;
using System.Linq;
using HtmlAgilityPack;
using Microsoft.CSharp.RuntimeBinder;
using Silver.Models.SilverModels;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// One instance holds one constraint list, and each Evaluate call reuses its Errors collection,
    /// so results from concurrent calls on the same instance would mix.
    /// </summary>
    public class ConstraintEvaluator
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, in which case Evaluate skips the
        /// loop and returns true.
        /// </summary>
        List<ConstraintBase> constraints = null;
        /// <summary>
        /// Collects the missing-property errors of the last Evaluate call.
        /// </summary>
        Errors errors = new Errors();
        public ConstraintEvaluator()
        {

        }

        public ConstraintEvaluator(List<ConstraintBase> constraints)
        {
            // The caller's list is kept by reference, and Evaluate overwrites PropertyValue on its
            // elements, so the caller sees those changes.
            this.constraints = constraints;
        }

        /// <summary>
        /// Retrieves the string value of the specified parameter based on its type and the business entity.
        /// </summary>
        /// <remarks>Business entity properties and security properties are resolved through the business entity;
        /// literals and all other types return the parameter value as is. LDAP_SECURITY_PROPERTY is not supported.</remarks>
        /// <param name="parameter">The parameter whose value is to be retrieved.</param>
        /// <param name="businessEntity">The business entity used to resolve business entity properties and security properties.</param>
        /// <returns>The resolved string value for the specified parameter.</returns>
        /// <exception cref="NotSupportedException">Thrown when the parameter type is LDAP_SECURITY_PROPERTY.</exception>
        private string GetParameterValue(SilverParameter parameter, IBusinessEntity businessEntity)
        {
            // This helper is used only for the value side with BUSINESS_ENTITY_PROPERTY. Evaluate
            // resolves the other types inline.
            switch (parameter.ParameterType)
            {
                case SilverParameterType.BUSINESS_ENTITY_PROPERTY:
                    var bePropertyParameter = businessEntity.Property(parameter.Value);
                    return bePropertyParameter.Value.ToString();

                case SilverParameterType.SECURITY_PROPERTY:
                    // A new context is built here, separate from the one Evaluate creates. Its
                    // match is on MappingPropertyName, whereas Evaluate matches security
                    // properties on Name.
                    var valueEvaluatorContext = new ValueEvaluatorContext(businessEntity);
                    var securityProperty = valueEvaluatorContext.SecurityProperties.FirstOrDefault(x => x.MappingPropertyName == parameter.Value);
                    return securityProperty.Value.ToString();

                case SilverParameterType.LITARAL:
                    return parameter.Value;

                case SilverParameterType.LDAP_SECURITY_PROPERTY:
                    throw new NotSupportedException("LDAP security properties are not supported.");

                default:
                    return parameter.Value;
            }
        }

        /// <summary>
        /// Evaluates whether the specified business entity satisfies all configured constraints.
        /// </summary>
        /// <param name="businessEntity">The business entity to evaluate against the current constraints. Cannot be null.</param>
        /// <returns>true if the business entity meets all defined constraints; otherwise, false.</returns>
        public bool Evaluate(IBusinessEntity businessEntity)
        {
            var isValid = true;
            // Errors returns this same instance, so a reference a caller kept from an earlier call
            // is emptied here too.
            errors.Clear();

            if (constraints != null && constraints.Count > 0)
            {
                // One context per call is shared by every constraint and every ValueEvaluator in
                // this call.
                var valueEvaluatorContext = new ValueEvaluatorContext(businessEntity);

                foreach (var constraint in constraints)
                {
                    if (constraint.PropertyValueParameter != null)
                    {
                        if (constraint.PropertyValueParameter.ParameterType == SilverParameterType.BUSINESS_ENTITY_PROPERTY)
                        {
                            // This uses businessEntity.Property with no null check. The name side
                            // below uses FindBusinessEntityProperty and checks for null.
                            constraint.PropertyValue = GetParameterValue(constraint.PropertyValueParameter, businessEntity);
                        }
                        else if (constraint.PropertyValueParameter.ParameterType == SilverParameterType.SECURITY_PROPERTY)
                        {
                            var securityProperty = valueEvaluatorContext.SecurityProperties.GetProperties().FirstOrDefault(x => x.Name == constraint.PropertyValueParameter.Value);
                            // When no security property matches, PropertyValue keeps whatever it
                            // already held, which may be a value written by an earlier call.
                            if (securityProperty != null)
                            {
                                constraint.PropertyValue = securityProperty.ValueToString;
                            }
                        }
                        else if (constraint.PropertyValueParameter.ParameterType == SilverParameterType.LITARAL)
                        {
                            constraint.PropertyValue = constraint.PropertyValueParameter.Value;
                        }
                        else if (constraint.PropertyValueParameter.ParameterType == SilverParameterType.MODEL_PROPERTY)
                        {
                            // MODEL_PROPERTY values are copied verbatim, like literals. Any other
                            // type leaves PropertyValue unchanged.
                            constraint.PropertyValue = constraint.PropertyValueParameter.Value;
                        }
                    }

                    // Stays null if the name parameter is missing, its lookup finds nothing, or
                    // its type is not handled below. Each of those cases leads to the error added
                    // in the else branch.
                    string propertyName = null;

                    if (constraint.PropertyNameParameter != null)
                    {
                        if (constraint.PropertyNameParameter.ParameterType == SilverParameterType.BUSINESS_ENTITY_PROPERTY)
                        {
                            var businessEntityProperty = businessEntity.FindBusinessEntityProperty(constraint.PropertyNameParameter.Value);
                            if (businessEntityProperty != null)
                            {
                                // The left operand of the comparison is this property's value, not
                                // its name.
                                propertyName = businessEntityProperty.ValueToString;
                            }
                        }
                        else if (constraint.PropertyNameParameter.ParameterType == SilverParameterType.SECURITY_PROPERTY)
                        {
                            var securityProperties = valueEvaluatorContext.SecurityProperties.GetProperties();
                            var securityProperty = securityProperties.FirstOrDefault(x => x.Name == constraint.PropertyNameParameter.Value);
                            if (securityProperty != null)
                            {
                                propertyName = securityProperty.ValueToString;
                            }
                        }
                        else if (constraint.PropertyNameParameter.ParameterType == SilverParameterType.LITARAL)
                        {
                            propertyName = constraint.PropertyNameParameter.Value;
                        }
                        else if (constraint.PropertyNameParameter.ParameterType == SilverParameterType.MODEL_PROPERTY)
                        {
                            propertyName = constraint.PropertyNameParameter.Value;
                        }
                    }

                    var hasPassed = false;

                    if (propertyName != null)
                    {
                        // A fresh evaluator per constraint keeps its Errors and ValueToString
                        // limited to this constraint.
                        var valueEvaluator = new ValueEvaluator(valueEvaluatorContext, constraint.ClassName + ": ");

                        // This reads as (A || B || C || D || E) ? ValueToString : PropertyValue,
                        // with short-circuiting. The evaluators are tried in order (basement call
                        // from PropertyValueBasementCall, basement call from PropertyValue, entity
                        // property, security property, constant), and the first that returns true
                        // ends the chain. If none does, the raw PropertyValue is used.
                        var resultantPropertyValue = !(!valueEvaluator.EvaluateBasementCall(constraint.PropertyValueBasementCall, constraint.BasementDomain, constraint.BasementDomainIdentifier) && !valueEvaluator.EvaluateBasementCall(constraint.PropertyValue, constraint.BasementDomain, constraint.BasementDomainIdentifier)
                                                                                                                                                && !valueEvaluator.EvaluateBusinessEntityProperty(constraint.PropertyValue) && !valueEvaluator.EvaluateSecurityProperty(constraint.PropertyValue)) || valueEvaluator.EvaluateConstant(constraint.PropertyValue) ? valueEvaluator.ValueToString : constraint.PropertyValue;

                        // If the evaluator reported errors, hasPassed stays false and the method
                        // returns false, but those errors are not copied into this instance's
                        // Errors.
                        if (valueEvaluator.Errors.Count == 0)
                        {
                            hasPassed = EvaluateCondition(propertyName, resultantPropertyValue, constraint.DataType, constraint.Operator);
                        }
                    }
                    else
                    {
                        // The message shows constraint.PropertyName, not the unresolved
                        // PropertyNameParameter.Value.
                        errors.Add(new Error(string.Format("{0}: Configured property [{1}] not found", constraint.ClassName, constraint.PropertyName)));
                    }

                    // Returning at the first failure means later constraints are neither resolved
                    // nor checked. Their PropertyValue keeps its previous content.
                    if (!hasPassed || errors.Count > 0)
                    {
                        return false;
                    }
                }
            }

            // Reached only when every constraint passed, or when there were none.
            return isValid;         // Validation succeded.
        }

        /// <summary>
        /// Operator and dataType strings must match exactly, including case. An unknown dataType
        /// falls back to a string comparison.
        /// </summary>
        public bool EvaluateCondition(object value1, object value2, string dataType, string _operator)
        {
            try
            {
                // Convert values based on dataType
                object convertedValue1 = ConvertToType(value1, dataType);
                object convertedValue2 = ConvertToType(value2, dataType);

                // Compare values using the operator
                switch (_operator)
                {
                    case "EQ":
                        // Equals compares by value for converted ints, doubles, dates and strings,
                        // but by reference for byte arrays from oledbimage.
                        return ((dynamic)convertedValue1).Equals((dynamic)convertedValue2);

                    case "NE":
                        return !((dynamic)convertedValue1).Equals((dynamic)convertedValue2);

                    case "GT":
                        // For the default string type, string has no > operator, so the runtime
                        // binder throws. The catch below then rewraps that exception, as it does
                        // for the other relational operators.
                        return (dynamic)convertedValue1 > (dynamic)convertedValue2;

                    case "GE":
                        return (dynamic)convertedValue1 >= (dynamic)convertedValue2;

                    case "LT":
                        return (dynamic)convertedValue1 < (dynamic)convertedValue2;

                    case "LE":
                        return (dynamic)convertedValue1 <= (dynamic)convertedValue2;

                    case "Contains":
                        if (convertedValue1 is string str && convertedValue2 is string substr)
                        {
                            // string.Contains(string) is an ordinal, case-sensitive search.
                            return str.Contains(substr);
                        }
                        throw new InvalidOperationException("Contains is only valid for strings.");

                    case "NotContains":
                        if (convertedValue1 is string searched && convertedValue2 is string excluded)
                        {
                            return !searched.Contains(excluded);
                        }
                        throw new InvalidOperationException("Contains is only valid for strings.");

                    case "StartsWith":
                        if (convertedValue1 is string text && convertedValue2 is string prefix)
                        {
                            // StartsWith and EndsWith with a single string argument use the
                            // current culture. Contains, by contrast, is ordinal.
                            return text.StartsWith(prefix);
                        }
                        throw new InvalidOperationException("StartsWith is only valid for strings.");

                    case "EndsWith":
                        if (convertedValue1 is string subject && convertedValue2 is string suffix)
                        {
                            return subject.EndsWith(suffix);
                        }
                        throw new InvalidOperationException("EndsWith is only valid for strings.");

                    default:
                        throw new InvalidOperationException($"Operator '{_operator}' is not supported.");
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the inner exception is not attached. A conversion
                // failure therefore surfaces as "Error performing operation: Error converting to
                // type 'int': ...".
                throw new InvalidOperationException($"Error performing operation: {ex.Message}");
            }
        }

        private object ConvertToType(object value, string dataType)
        {
            try
            {
                switch (dataType)
                {
                    case "int":
                        // Convert.ToInt32 rounds a double to the nearest even integer, so 2.5
                        // becomes 2, and it returns 0 for null. A string like "abc" throws a
                        // FormatException, which is rethrown below.
                        return Convert.ToInt32(value);

                    case "boolean":
                        // Example: " True " becomes "true" and yields true. Any other text, such
                        // as "yes" or "0", yields false.
                        var valueLowered = value.ToString().ToLower().Trim();
                        if (valueLowered == "true" || valueLowered == "1")
                        {
                            return true;
                        }
                        return false;

                    case "float":
                        return Convert.ToDouble(value);

                    case "datetime":
                        // Parsing uses the current culture.
                        return DateTime.Parse(value.ToString());

                    case "date":
                        // Dropping the time of day makes two timestamps on the same day compare as
                        // equal.
                        return DateTime.Parse(value.ToString()).Date;

                    case "time":
                        // Example: "01:30" parses to one hour thirty minutes.
                        return TimeSpan.Parse(value.ToString());

                    case "guid":
                        return Guid.Parse(value.ToString());

                    case "oledbimage":
                        if (!(value is byte[]))
                            throw new InvalidCastException("Value must be a byte array for oledbimage.");
                        return value;

                    default:
                        // Convert.ToString returns an empty string for a null value.
                        return Convert.ToString(value);
                }
            }
            catch (Exception ex)
            {
                // Every conversion failure, including a null value in the ToString-based cases,
                // becomes an InvalidCastException, which EvaluateCondition wraps again.
                throw new InvalidCastException($"Error converting to type '{dataType}': {ex.Message}");
            }
        }

        public Errors Errors
        {
            get
            {
                // This is the live collection, which is cleared at the start of each Evaluate
                // call. It holds only missing-property errors.
                return errors;
            }
        }
    }
}
