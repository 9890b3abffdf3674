using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silver.Configuration;
using Silver.Core;
using System.ComponentModel;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
    [Serializable()]
    [DataObject(true)]
    public class BusinessEntityProperties : List<BusinessEntityProperty>, ICloneable
    {
        
        /// <summary>
        /// De ObjectDataSource omgevingen vereisen dat er een methode wordt gedefinieerd die wordt aangeroepen om de data op te halen
        /// </summary>
        /// <returns>De BusinessEntityPropertys</returns>
        [System.ComponentModel.DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<BusinessEntityProperty> GetProperties()
        {
            // Returns this same instance, so changes made by the data source change this list
            // directly.
            return this;
        }

        /// <summary>
        /// Zet de gekregen Rule-properties om naar GUI/Configuration-properties 
        /// </summary>
        /// <param name="ruleProps">De List met IRuleBusinessEntityProperty objecten</param>
        /// <returns>Een nieuwe lijst met de van Rules gekregen properties</returns>
        public static BusinessEntityProperties GetProperties(List<IRuleBusinessEntityProperty> ruleProps)
        {
            // A null input gives null rather than an empty list, so callers must check for null.
            if (ruleProps == null) return null;

            BusinessEntityProperties GUIprops = new BusinessEntityProperties();
            GUIprops.Clear();
            // A direct cast, so any element that is not a BusinessEntityProperty throws
            // InvalidCastException.
            GUIprops.AddRange(ruleProps.Select(p => (BusinessEntityProperty)p).ToList());

            return GUIprops;
        }

        /// <summary>
        /// Zet deze GUI-properties om naar de Rule-properties 
        /// </summary>
        /// <returns>Een nieuwe List met deze properties als IRuleBusinessEntityProperty</returns>
        public List<IRuleBusinessEntityProperty> GetRuleProperties()
        {
            // Uses "as", so an element that does not implement the interface becomes null instead
            // of throwing.
            return this.Select(p => p as IRuleBusinessEntityProperty).ToList();
        }
        /// <summary>
        ///     Een kopie van deze lijst
        /// </summary>
        /// <returns>Een ondiepe kopie van deze lijst</returns>
        public object Clone()
        {
            // Shallow copy: the new list shares the same property objects, so changing a property
            // through the copy also changes it here; adding or removing elements does not.
            BusinessEntityProperties clone = new BusinessEntityProperties();
            clone.AddRange(this);
            clone.IsAnonymousCredential = isAnonymousCredential;
            return clone;
        }
        /// <summary>
        /// Welke property is de primary key
        /// </summary>
        public BusinessEntityProperty KeyProperty
        {
            get
            {
                // Returns the first property flagged PrimaryKey, or null when none is flagged.
                return this.Find(p => p.PrimaryKey);
            }
        }
        /// <summary>
        /// Één of meerdere properties leveren samen de identifier voor deze business entity
        /// </summary>
        public string EntityIdentifier
        {
            get
            {
                // Parts are joined in ascending IdentifierPart order from 1 to 99, with " | "
                // between them; for parts 1 and 2 holding "A" and "B" the result is "A | B".
                string value = "";
                for (int i = 1; i < 100; i++)
                {
                    // Only the first property with a given part number is used; parts of 0 or 100
                    // and above are never included.
                    if (this.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()) != null)
                    {
                        if (value.Length > 0) value += " | ";
                        value += this.Find(p => p.Mapping.IdentifierPart.ToString() == i.ToString()).Base.ValueToString;
                    }
                }
                // Without any identifier parts it falls back to the primary key value; with no
                // primary key property Find returns null and this throws.
                if (value.Length==0)
                    value=this.Find(p => p.Mapping.Base.PrimaryKey).Base.ValueToString;
                return value;
            }
        }
        /// <summary>
        /// Selects the properties shown as list columns. Only properties whose Mapping.Type is
        /// empty are considered, and HideFromUI always wins over the other rules.
        /// </summary>
        public BusinessEntityProperties ListColumnFields
        {
        get 
	        {
            BusinessEntityProperties lcp = new BusinessEntityProperties();
            foreach (BusinessEntityProperty P in this)
            {
                bool includeProp = false;
                if (P.Mapping.Type=="")
                {
                    if (P.Mapping.List.ListColumnField)
                    {
                        includeProp = true;
                        if (P.Mapping.Source != null)
                        {
                            // A signature source removes the field from the list columns.
                            if (!P.Mapping.Source.IsSignature) includeProp=true; else includeProp = false;
                        }
                        // Guid columns are hidden unless the label or input control type starts
                        // with "CSSilver" and a property name is mapped.
                        if (P.Mapping.DataType == "guid")
                        {
                            includeProp = false;
                            if (P.Mapping.Base.LabelControl != null)
                            {
                                if (P.Mapping.Base.LabelControl.ControlType.StartsWith("CSSilver"))
                                {
                                    if (P.Mapping.PropertyName != null) includeProp = true;
                                }
                            }
                            if (P.Mapping.Base.InputControl != null)
                            {
                                if (P.Mapping.Base.InputControl.ControlType.StartsWith("CSSilver"))
                                {
                                    if (P.Mapping.PropertyName != null) includeProp = true;
                                }
                            }
                        }
                    }
                    if (P.Mapping.HideFromUI) includeProp = false;
                    if (includeProp)
                        lcp.Add(P);
                }
            }
            return lcp;

	        }
        }


        private bool isAnonymousCredential = false;
        public bool IsAnonymousCredential { get { return isAnonymousCredential; } set { isAnonymousCredential = value; } }






    }
}
