/*
 * Base class for binding strategies. Bind is a virtual no-op that derived strategies override. The
 * protected AssignSearchProperty overloads put a search value and operator onto a business
 * property, turning null equality tests into ISNULL and ISNOTNULL.
 */
using System;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Rules;

namespace Silver.BusinessEntities
{
    public class DataBindStrategy
	{
        /// <summary>
        /// The base version leaves every argument, including signatureCollision, untouched.
        /// </summary>
        public virtual void Bind(SilverBusinessEntity sbe, SilverBusinessEntity mainBusinessEntity, SilverBusinessEntities businessEntities, SilverBusinessObjects businessObjects, string primaryKeyValue, string selectedBusinessEntity, BusinessEntityProperties securityProperties, Errors errors, ConfigurationStore configurationStore, int retrievePer, ref bool signatureCollision, Func<SilverBusinessEntityConfiguration, SilverBusinessEntity> instantiateSilverBusinessEntity, Action<string, string> addDebugMessage)
        {

        }

        protected bool AssignSearchProperty(BusinessEntityProperty sbelProp, object value, string searchOperator, string searchInValues, string searchInLookUp)
        {
            // IN and NOTIN are matched case-insensitively. They store the value together with the
            // in-values and lookup strings, and they return true whatever the value is.
            if (searchOperator.ToLower() == "in" || searchOperator.ToLower() == "notin")
            {   // IN object in configuratie
                sbelProp.Value = value;
                sbelProp.SearchOperator = searchOperator;
                sbelProp.SearchOperatorInValues = searchInValues;
                sbelProp.SearchOperatorInLookUp = searchInLookUp;
                return true;
            }
            else
                return AssignSearchProperty(sbelProp, value, searchOperator);
        }

        protected bool AssignSearchProperty(BusinessEntityProperty sbelProp, object value, string searchOperator)
        {
            // A null value is mapped only for "EQ" (to ISNULL) and "NE" (to ISNOTNULL), and both
            // are compared case-sensitively. For any other operator the property is left as it
            // was, and the result below depends on its earlier state.
            if (value == null)
            {
                if (searchOperator == "EQ")
                {
                    sbelProp.Value = value;
                    sbelProp.SearchOperator = "ISNULL";
                    return true;
                }
                else
                if (searchOperator == "NE")
                {
                    sbelProp.Value = value;
                    sbelProp.SearchOperator = "ISNOTNULL";
                    return true;
                }
            }
            else
            {
                sbelProp.Value = value;
                sbelProp.SearchOperator = searchOperator;
            }

            // Reports whether anything usable was set. An empty value string together with an
            // empty operator gives false.
            return (sbelProp.ValueToString.Length > 0 || sbelProp.SearchOperator.Length > 0);
        }
	}
}
