/*
 * Holds one configured field of a business entity at run time: its value, lookup values, search
 * settings, ordering and UI flags, with all configuration read from Mapping. Setting Value or the
 * lookup values also copies them onto Base, a BaseEntityProperty, and Value changes raise
 * OnValueChange. Text input is turned into the mapped data type by SetStringToValue, which the
 * ValueToString setter calls, or checked without assigning by TryParse. CompareTo uses the same
 * data type names to compare typed values and falls back to text. FormatValue renders the value
 * for display and backs UIValue until a caller sets it. The parameterless constructor leaves
 * Mapping null, and most members dereference it, so Mapping must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Silver.Configuration;
using Silver.Core;
using System.Collections;
using System.Globalization;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{

    [Serializable()]
	public class BusinessEntityProperty : IRuleBusinessEntityProperty, IComparable
	{


		/// <summary>
		/// Creates Base up front because the Value and lookup setters write through to it.
		/// </summary>
		public BusinessEntityProperty()
		{
			Base = new BaseEntityProperty();
				
		}
		/// <summary>
		/// Chains to the parameterless constructor so Base exists. Name comes from
		/// Mapping.PropertyName, or from Mapping.Base.BaseEntityPropertyName when that is null. The
		/// mapping argument must not be null.
		/// </summary>
		public BusinessEntityProperty(BusinessEntityPropertyMapping mapping): this()
		{
     	     Mapping = mapping;
		    if(Mapping.PropertyName!=null)
		    {
		        name=Mapping.PropertyName;
		    }
		    else
		    {
		        name=Mapping.Base.BaseEntityPropertyName;
		    }
		}

        /// <summary>
        /// Converts an incoming value to this property's configured form without assigning it.
        /// result starts as the input, and the return value tells whether the input was accepted.
        /// value must not be null, since its ToString is called.
        /// </summary>
        public bool TryParse(object value, out object result)
        {
            bool conversionSucceeded=false;
            result = value;
            // Boolean-treated properties accept only the configured true or false text, and result
            // keeps that text rather than becoming a bool. Any other text returns false. For
            // example, with true text "Y", input "Y" succeeds and "yes" fails.
            if (mapping.Base.TreatAsBoolean)
            {
                if (value.ToString() == mapping.Base.BooleanFalseValue)
                {
                    result = mapping.Base.BooleanFalseValue;
                    conversionSucceeded = true;
                }
                if (value.ToString() == mapping.Base.BooleanTrueValue)
                {
                    result = mapping.Base.BooleanTrueValue;
                    conversionSucceeded = true;
                }
            }
            else
            {
                // Only string input is parsed; input of any other type is taken as already typed
                // and passes unchanged with success.
                if (value.GetType().FullName == "System.String")
                {
                    //Is should be Guid, Int32, boolean, float, datetime, String
                    switch (Mapping.DataType)
                    {
                        // Unlike the other cases, guid text is not pre-checked, so text that the
                        // Guid constructor rejects throws out of this method instead of returning
                        // false.
                        case "guid":
                            result = new Guid(value.ToString());
                            conversionSucceeded = true;
                            break;
                        case "string":
                            result = value;
                            conversionSucceeded = true;
                            break;
                        case "bool":
                            // Any text other than "0", "false" (any case) or "" becomes true.
                            result = (value.ToString() != "0" && value.ToString() != "" && value.ToString().ToLower() != "false");
                            conversionSucceeded = true;
                            break;
                        // Date, time and datetime all parse to a full DateTime using the current
                        // culture. On failure, result stays the original text and false is
                        // returned.
                        case "datetime":
                        case "date":
                        case "time":
                            if (DateTime.TryParse(value.ToString(), out DateTime parsedDateTime))
                            {
                                result = parsedDateTime;
                                conversionSucceeded = true;
                            }
                            break;
                        case "float":
                            if (Single.TryParse(value.ToString(), out Single parsedFloat))
                            {
                                result = parsedFloat;
                                conversionSucceeded = true;
                            }
                            break;
                        // Example: with DataType int, "42" gives Int32 42 and true. "4.2" fails
                        // Int32.TryParse, so result stays "4.2" and false is returned. Float
                        // parsing likewise follows the current culture's decimal separator.
                        case "int":
                            if (Int32.TryParse(value.ToString(), out Int32 parsedInt))
                            {
                                result = parsedInt;
                                conversionSucceeded = true;
                            }
                            break;
                    }
                }
                else
                {
                    conversionSucceeded = true;
                }
            }

            // Data types not named in the switch leave conversionSucceeded false, even for string
            // input.
            return conversionSucceeded;
        }

        /// <summary>
        /// Orders this property's Value against a raw value for IComparable. It settles nulls
        /// first, then equal text, then configured booleans, then a typed comparison by DataType,
        /// and finally a culture-sensitive comparison of the two texts. A null argument ranks this
        /// property as greater, and so does a null Value against a non-null argument.
        /// </summary>
        public int CompareTo(object value)
        {
            if (value == null && Value == null) return 0;
            if (value == null) return 1;
            if (value == null && ValueToString == "") return 0;
            // Values whose text forms match are equal before any conversion, so a Value of Int32 5
            // and the argument "5" compare as 0.
            if (value.ToString() == ValueToString) return 0;
            if (Value == null) return 1;
            try
            {

                // With boolean treatment, each side counts as true only if its text equals
                // BooleanTrueValue, so false sorts before true. Example: true text "Y", this "Y"
                // and argument "N" give 1.
                if (mapping.Base.TreatAsBoolean)
                {
                    bool thisBool = (ValueToString == mapping.Base.BooleanTrueValue);
                    bool thatBool = (value.ToString() == mapping.Base.BooleanTrueValue);
                    return thisBool.CompareTo(thatBool);
                }
                // A string argument is converted by the same rules as TryParse. When parsing fails
                // it stays a string, so the typed case below skips it and the text fallback
                // decides.
                if (value.GetType().FullName == "System.String")
                {
                    //Is should be Guid, Int32, boolean, float, datetime, String
                    switch (Mapping.DataType)
                    {
                        case "guid":
                            value = new Guid(value.ToString());
                            break;
                        case "string":
                            break;
                        case "bool":
                            value = value.ToString() != "0" && value.ToString() != "" && value.ToString().ToLower() != "false";
                            break;
                        case "datetime":
                        case "date":
                        case "time":
                            if (DateTime.TryParse(value.ToString(), out DateTime parsedDateTime))
                            {
                                value = parsedDateTime;
                            }
                            break;
                        case "float":
                            if (Single.TryParse(value.ToString(), out Single parsedFloat))
                            {
                                value = parsedFloat;
                            }
                            break;
                        case "int":
                            if (Int32.TryParse(value.ToString(), out Int32 parsedInt))
                            {
                                value = parsedInt;
                            }
                            break;

                    }
                }


                DateTime thisDateTime;
                // CompareTo vergelijkt alleen objecten van hetzelfde type, gebruik de waarde van dit object Value
                switch (this.Mapping.DataType)
                {
                    // Each typed case needs both this Value and the converted argument to hold
                    // that exact runtime type; otherwise the case breaks and the text fallback at
                    // the end decides.
                    case "guid":
                        if (this.Value.GetType().FullName == "System.Guid" && value.GetType().FullName == "System.Guid")
                        {
                            return ((Guid)this.Value).CompareTo((Guid)value);
                        }

     					break;
					// string has no typed comparison and always ends in the text fallback.
					case "string":                         
                        break;
					// This case matches the data type name "boolean". A "bool" property finds no
					// case here and is compared through the text fallback.
					case "boolean":

                        if (this.Value.GetType().FullName == "System.Boolean" && value.GetType().FullName == "System.Boolean")
     					{
						return ((bool)this.Value).CompareTo((bool)value);
     					}
     					break;
					// date compares calendar days only and ignores the time of day.
					case "date":

                        if (this.Value.GetType().FullName == "System.DateTime" && value.GetType().FullName == "System.DateTime")
     					{
                            thisDateTime = ((DateTime)this.Value);
                            thisDateTime = thisDateTime.Date;
                            return thisDateTime.CompareTo(((DateTime)value).Date);
     					}
     					break;
					// time compares only the time of day, so 10:00 on one day ranks after 09:00 on
					// a later day.
					case "time":

                        if (this.Value.GetType().FullName == "System.DateTime" && value.GetType().FullName == "System.DateTime")
     					{
                            thisDateTime = ((DateTime)this.Value);
                            return thisDateTime.TimeOfDay.CompareTo(((DateTime)value).TimeOfDay);
     					}
     					break;
					case "datetime":

                        if (this.Value.GetType().FullName == "System.DateTime" && value.GetType().FullName == "System.DateTime")
     					{
                            thisDateTime = ((DateTime)this.Value);
                            return thisDateTime.CompareTo((DateTime)value);
     					}
     					break;
					// Example: a Value stored as the string "9" fails this type check, so the
					// fallback compares "9" with "10" as text and ranks 9 after 10.
					case "int":
						if (this.Value.GetType().FullName=="System.Int32" && value.GetType().FullName=="System.Int32")
						{
						return ((Int32)this.Value).CompareTo((Int32)value);
							
						}
						break;
					case "float":
						if (this.Value.GetType().FullName=="System.Single" && value.GetType().FullName=="System.Single")
						{
						return ((Single)this.Value).CompareTo((Single)value);
							
						}
						break;



                }
            }
            catch (Exception)
            {
                
                
            }

            // Any exception inside the try, such as a malformed guid argument, is swallowed and
            // ends here. value.ToString() is the text of the possibly converted argument, and the
            // comparison follows the current culture.
            return ValueToString.CompareTo(value.ToString());
        }
            /// <summary>
            /// Zet een string om naar the var type van deze property
            /// </summary>
            /// <param name="stringValue">te converteren waarde</param>
            public void SetStringToValue(string stringValue)
        {

            // Utils.Cast converts the text to the mapped data type. If it throws, Value becomes
            // DBNull. Each assignment to Value fires OnValueChange.
            try
            {
                Value = Utils.Cast(stringValue, this.Mapping.DataType);
            }
            catch (Exception)
            {
                Value = DBNull.Value;
            }
            // Checks the field by reference against the DBNull singleton, so this also covers Cast
            // itself returning DBNull. Only a data type named "boolean" (any case) gets a second
            // try: the configured true or false text maps to a bool. This fires OnValueChange a
            // second time. Other text leaves DBNull, which ValueToString shows as an empty string.
            if (value == DBNull.Value)
            {
                switch (this.mapping.DataType.ToLower())
                {
                    case "boolean":
                        if (stringValue == mapping.Base.BooleanTrueValue)
                        {
                            Value = true;
                            break;
                        }

                        if (stringValue == mapping.Base.BooleanFalseValue)
                            Value = false;
                        break;
                }
            }

        }
        /// <summary>
        /// Vergelijken gevraagde naam met deze naam. Propertynaam met of zonder entitynaam.
        /// Propertynaam en entitynaam uitgevraagd
        /// </summary>
        /// <param name="propertyName">te vergelijden naam</param>
        /// <returns>Is het gelijk</returns>
        public bool CompareName(string propertyName)
        {
            // Eerst kijken of de name een . bevat
            if (propertyName.Contains("."))
            {
                // Only the first two dot-separated parts are used, so "Order.Total.X" compares as
                // entity "Order" and property "Total".
                string[] splitName = propertyName.Split('.');
                return (CompareName(splitName[0], splitName[1]));

            }
            else
            {
                // Without a dot, only Mapping.PropertyName is compared, exactly and
                // case-sensitively. Neither the Name field nor the entity name plays a part.
                return (propertyName == this.mapping.PropertyName);
            }
        }
        /// <summary>
        /// Vergelijken gevraagde naam met deze naam.
        /// </summary>
        /// <param name="baseEntityName">Naam van de Base Entity behorende bij de property</param>
        /// <param name="propertyName">De naam van te vergelijken property</param>
        /// <returns>Of de Base Entity naam en de property naam gelijk zijn aan die van deze property</returns>
        public bool CompareName(string baseEntityName, string propertyName)
        {
            // Both parts must match exactly: the entity name against Mapping.Base.BaseEntityName
            // and the property name against Mapping.PropertyName.
            return (baseEntityName == this.mapping.Base.BaseEntityName && propertyName == this.mapping.PropertyName);
        }



        /// <summary>
        /// Methode om het hideFromUI van de properties te bepalen gebaseerd op de editmode
        /// </summary>
        /// <param name="editMode">De edit mode actief</param>
        /// <returns>Als het veld van het UI verborgen moet worden, true</returns>
        public bool HideInputField(EditModes editMode)
        {
            // The three add modes consult ShowOnAddNew and Edit consults ShowOnUpdate. HideFromUI
            // hides the field in every mode, and ShowOnAddLink is not consulted here. Example:
            // with ShowOnAddNew false, the field is hidden in AddNew but shown in Edit.
            if (editMode == EditModes.AddNew || editMode == EditModes.AddNewChild || editMode == EditModes.CreateNewChild)
                return this.hideFromUI || !showOnAddNew;
            if (editMode == EditModes.Edit)
                return this.hideFromUI || !showOnUpdate;
            return hideFromUI;
        }
        /// <summary>
        /// Filled from the mapping by the mapping constructor; CompareName does not read it.
        /// </summary>
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }



        /// <summary>
        /// BusinessEntityProperties.KeyProperty returns the first property in the list with this
        /// flag set.
        /// </summary>
        private bool primaryKey = false;
        public bool PrimaryKey
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }

        /// <summary>
        /// DataType, lookups, value formats, boolean texts and input precision all come from this
        /// configuration.
        /// </summary>
        private BusinessEntityPropertyMapping mapping;
        public BusinessEntityPropertyMapping Mapping
        {
            get { return mapping; }
            set { mapping = value; }
        }
        /// <summary>
        /// Receives copies of Value, LookUpValue and LookUpCodeValue on every set and holds
        /// ValidationErrorMessage. Assigning null here makes those setters throw.
        /// </summary>
        private BaseEntityProperty baseProperty;
        public BaseEntityProperty Base
        {
            get
            {
                return this.baseProperty;
            }
            set
            {
                baseProperty = value;
            }
        }

        private string navigateUrl = "";
        public string NavigateUrl
        {
            get { return navigateUrl; }
            set { navigateUrl = value; }
        }

        private string navigateTarget = "";
        public string NavigateTarget
        {
            get { return navigateTarget; }
            set { navigateTarget = value; }
        }

        private object value;

        /// <summary>
        /// The setter updates the field first, then Base, then runs OnValueChange, so a listener
        /// sees both copies already updated. With no listener the call is skipped.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {

                this.value = value;
                baseProperty.Value = value;
                OnValueChange?.Invoke();
            }
        }

        private object lookUpValue;
        private object lookUpCodeValue;

        /// <summary>
        /// The lookup values are copied onto Base like Value, but setting them does not fire
        /// OnValueChange. FormatValue shows LookUpValue instead of Value when the label mapping has
        /// a lookup.
        /// </summary>
        public object LookUpValue
        {
            get { return lookUpValue; }
            set
            {
                lookUpValue = value;
                baseProperty.LookUpValue = value;
            }
        }
        public object LookUpCodeValue
        {
            get { return lookUpCodeValue; }
            set
            {
                lookUpCodeValue = value;
                baseProperty.LookUpCodeValue = value;
            }
        }
        /// <summary>
        /// Handeling object
        /// </summary>
        private object defaultSearchValue;

        public object DefaultSearchValue
        {
            get { return defaultSearchValue; }
            set { defaultSearchValue = value; }
        }
        /// <summary>
        /// Value used as the right side value in a between operation
        /// </summary>
        private object defaultSearchRangeEndValue;

        public object DefaultSearchRangeEndValue
        {
            get { return defaultSearchRangeEndValue; }
            set { defaultSearchRangeEndValue = value; }
        }
        private string linkValue = "";
        /// <summary>
        /// Null gives an empty string, and so does DBNull, whose ToString is empty. Other values
        /// use their own ToString, so DateTime and float text follow the current culture.
        /// </summary>
        public string ValueToString
        {
            get
            {
                if (value == null)
                {
                    return "";
                }
                else
                {
                    return value.ToString();
                }
            } // custom output
            // The assigned text is converted to the property's data type.
            set
            {
                SetStringToValue(value);
            } // custom input
         }
        /// <summary>
        /// Setting UIValue back to null makes it fall back to FormatValue again.
        /// </summary>
        private string uiValue = null;
        public string UIValue
        {
            // What SilverDataFormatter prepared; until then the formatted value.
            get { return uiValue ?? FormatValue(); }
            set { uiValue = value; }
        }
        public string LinkValue
        {
            get { return linkValue; }
            set { linkValue = value; }
        }



        /// <summary>
        /// Stored on Base. The getter returns an empty string when Base is null, but the setter
        /// requires Base to be set.
        /// </summary>
        public string ValidationErrorMessage
        {
            get
            {
                if (baseProperty != null)
                {
                    return baseProperty.ValidationErrorMessage;
                }
                else
                {
                    return "";
                }
            }
            set { baseProperty.ValidationErrorMessage = value; }
        }



        private object searchRangeEndValue = null;

        public object SearchRangeEndValue
        {
            get { return searchRangeEndValue; }
            set { searchRangeEndValue = value; }
        }
        /// <summary>
        /// Returns empty text when no range end value is set.
        /// </summary>
        public string SearchRangeEndValueToString
        {
            get 
            {
                string str = "";
                if (searchRangeEndValue != null) str = searchRangeEndValue.ToString();
                return str;
            }
        }
        /// <summary>
        /// Verborgen tot het UI
        /// </summary>
        private bool hideFromUI = false;
        public bool HideFromUI
        {
            get { return hideFromUI; }
            set { hideFromUI = value; }
        }

        private bool controlStyleApplicable = true;
        public bool ControlStyleApplicable
        {
            get { return controlStyleApplicable; }
            set { controlStyleApplicable = value; }
        }


        /// <summary>
        /// is het veld alleen lezen
        /// </summary>
        private bool readOnly = false;
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        /// <summary>
        /// Expicietelijk toont het UI deze property 
        /// </summary>
        private bool alwaysShowHeader;
        public bool AlwaysShowHeader
        {
            get { return alwaysShowHeader; }
            set { alwaysShowHeader = value; }
        }
        /// <summary>
        /// Laat de property zien tijdens het toevoegen ?
        /// </summary>
        private bool showOnAddNew = true;
        public bool ShowOnAddNew
        {
            get { return showOnAddNew; }
            set { showOnAddNew = value; }
        }
        /// <summary>
        /// Laat de property zien tijdens het toevoegen van een lokale link ?
        /// </summary>
        private bool showOnAddLink = true;
        public bool ShowOnAddLink
        {
            get { return showOnAddLink; }
            set { showOnAddLink = value; }
        }
        /// <summary>
        /// Laat de property zien tijdens het het updaten ?
        /// </summary>
        private bool showOnUpdate = true;
        public bool ShowOnUpdate
        {
            get { return showOnUpdate; }
            set { showOnUpdate = value; }
        }
        /// <summary>
        /// Is de property verplicht ingevuld ?
        /// </summary>
        private bool required = false;
        public bool Required
        {
            get { return required; }
            set { required = value; }
        }

        /// <summary>
        /// BusinessEntityProperties.ListColumnFields filters on Mapping.List.ListColumnField, not
        /// on this runtime flag.
        /// </summary>
        private bool listColumnField = false;
        public bool ListColumnField { get { return listColumnField; } set { listColumnField = value; } }
        private bool searchField = false;
        public bool SearchField { get { return searchField; } set { searchField = value; } }


        private bool lookupMasterField = false;
        public bool LookupMasterField { get { return lookupMasterField; } set { lookupMasterField = value; } }
        private bool lookupSlaveField = false;
        public bool LookupSlaveField { get { return lookupSlaveField; } set { lookupSlaveField = value; } }



        /// <summary>
        /// Value to be calculated from calculate method, we need a store place
        /// </summary>
        private object sourceCalculatedValue;

        private bool recalculationTriggerField = false;
        public bool RecalculationTriggerField { get { return recalculationTriggerField; } set { recalculationTriggerField = value; } }
        private bool recalculationTargetField = false;
        public bool RecalculationTargetField { get { return recalculationTargetField; } set { recalculationTargetField = value; } }

        private bool hideFromUITargetField = false;
        /// <summary>
        /// A property counts as a hide-from-UI trigger as soon as its target name list has any
        /// entry. The list cannot be replaced, only edited, so adding a name is what turns the
        /// trigger on.
        /// </summary>
        public bool HideFromUITriggerField { get { return HideFromUITargetPropertyNames.Count > 0; } }
        public bool HideFromUITargetField { get { return hideFromUITargetField; } set { hideFromUITargetField = value; } }
        private List<string> hideFromUITargetPropertyNames = new List<string>();
        public List<string> HideFromUITargetPropertyNames { get { return hideFromUITargetPropertyNames; } }
        private bool readOnlyTargetField = false;
        /// <summary>
        /// Works like HideFromUITriggerField: any entry in ReadOnlyTargetPropertyNames makes this
        /// property a read-only trigger.
        /// </summary>
        public bool ReadOnlyTriggerField { get { return ReadOnlyTargetPropertyNames.Count > 0; } }
        public bool ReadOnlyTargetField { get { return readOnlyTargetField; } set { readOnlyTargetField = value; } }
        private List<string> readOnlyTargetPropertyNames = new List<string>();
        public List<string> ReadOnlyTargetPropertyNames { get { return readOnlyTargetPropertyNames; } }
        private bool copyActionTargetField = false;
        public bool CopyActionTargetField { get { return copyActionTargetField; } set { copyActionTargetField = value; } }

        public object SourceCalculatedValue
        {
            get { return sourceCalculatedValue; }
            set { sourceCalculatedValue = value; }
        }
        private object sourceCalculatedDefaultValue;
        public object SourceDefaultValue
        {
            get { return sourceCalculatedDefaultValue; }
            set { sourceCalculatedDefaultValue = value; }
        }
        /// <summary>
        /// De zoek operator die op deze property toegepast wordt.
        /// Er kan maar een zoek operator per veld tegelijk getoond worden dus de value hieronder
        /// mag ge-overschreven worden door de configuratie actie
        /// </summary>
        private string searchOperator = "";

        public string SearchOperator
        {
            get { return searchOperator; }
            set { searchOperator = value; }
        }


        /// <summary>
        /// Als de operator in values is gebruikt dit.
        /// Het is sowieso IN; NOTIN, LIKE, NOTLIKE,
        /// (geen Equal en NotEqual vanwege het label verschil)
        /// </summary>
        private string searchOperatorInValues = "";
        public string SearchOperatorInValues
        {
            get { return searchOperatorInValues; }
            set { searchOperatorInValues = value; }
        }


        /// <summary>
        /// Als de operator in values is gebruikt dit.
        /// Het is sowieso and, or, equal en notEqual 
        /// </summary>
        private string searchOperatorInLookUp = "";
        public string SearchOperatorInLookUp
        {
            get { return searchOperatorInLookUp; }
            set { searchOperatorInLookUp = value; }
        }
        /// <summary>
        /// Each of these three methods returns a new BaseEntityPropertyLookUp on every call. The
        /// instance is built from the input, label or search lookup configuration, and the matching
        /// mapping section must not be null.
        /// </summary>
        public BaseEntityPropertyLookUp InstantiateInputLookUp()
        {
            return new BaseEntityPropertyLookUp(mapping.Input.LookUp);
        }
        public BaseEntityPropertyLookUp InstantiateLabelLookUp()
        {
            return new BaseEntityPropertyLookUp(mapping.Label.LookUp);
        }
        public BaseEntityPropertyLookUp InstantiateSearchLookUp()
        {
            return new BaseEntityPropertyLookUp(mapping.Search.LookUp);
        }
        /// <summary>
        /// Geef de waarde, in text formaat
        /// </summary>
        /// <returns>De gewenste waarde in tekst</returns>
        public string FormatValue()
        {
            string value = "";
            // Null or empty values format as an empty string before any mapping is read. When the
            // label has a lookup, the lookup text is shown whatever the data type.
            if (Value == null || Value.ToString().Length == 0)
            {
                value = "";
            }
            else if (Mapping.Label.LookUp != null)
            {
                value = (LookUpValue != null) ? LookUpValue.ToString() : "";
            }
            else
            {
                // The switch uses the lowercased DataType; unknown types fall to the default case
                // and show ValueToString.
                switch (this.Mapping.DataType.ToLower())
                {
                    case "string":
                        // ValueFormat is placed into a composite format string, so "N0" becomes
                        // "{0:N0}".
                        if (this.Mapping.Base.ValueFormat.Length > 0)
                        {
                            value = string.Format("{0:" + this.Mapping.Base.ValueFormat + "}", this.Value);
                        }
                        else
                        {
                            value = this.ValueToString;
                        }
                        break;
                    case "guid":
                        value = ValueToString;
                        break;
                    case "int":
                        if (this.Mapping.Base.ValueFormat.Length > 0)
                        {
                            // This path parses the text form again, so it needs Value text that
                            // int.Parse accepts. For example, 1234 with format "N0" gives "1,234"
                            // under an English current culture.
                            value = string.Format("{0:" + this.Mapping.Base.ValueFormat + "}", int.Parse(this.ValueToString));
                        }
                        else
                        {
                            value = this.ValueToString;
                        }
                        break;
                    case "float":
                        if (this.ValueToString.Length < 1)
                        {
                            Value = 0;
                        }
                        // Currency uses two decimals and the current culture's currency symbol and
                        // separators.
                        if (this.Mapping.Input.IsCurrency)
                        {
                            double amount = Convert.ToDouble(Value);
                            value = string.Format("{0:C2}", amount);
                        }
                        else if (this.Base.Mapping.ValueFormat.Length > 0)
                        {
                            // This branch reads ValueFormat through Base.Mapping rather than
                            // Mapping.Base, and formats with the nl-NL culture, so 1234.5 with
                            // "N2" gives "1.234,50".
                            value = Convert.ToSingle(this.Value).ToString(this.Base.Mapping.ValueFormat, CultureInfo.GetCultureInfoByIetfLanguageTag("nl-NL"));
                        }
                        else
                        {
                            // Without a format, the input precision sets NumberDecimalDigits for
                            // "{0:F}". The new NumberFormatInfo uses a dot separator, so precision
                            // 2 turns 3.14159 into "3.14".
                            value = string.Format(new NumberFormatInfo { NumberDecimalDigits = this.Mapping.Input.PrecisionValue }, "{0:F}", this.Value);
                        }
                        break;
                    // The date-like cases cast Value to DateTime. If Value holds any other type,
                    // the cast throws, the exception is swallowed and the result stays an empty
                    // string.
                    case "datetime":
                        try
                        {
                            if (this.Mapping.Base.ValueFormat.Length > 0)
                            {
                                value = ((DateTime)this.Value).ToString(this.Mapping.Base.ValueFormat);
                            }
                            else
                            {
                                value = this.ValueToString;
                            }
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    case "date":
                        try
                        {
                            if (this.Mapping.Base.ValueFormat.Length > 0)
                            {
                                value = ((DateTime)this.Value).ToString(this.Mapping.Base.ValueFormat);
                            }
                            else
                            {
                                value = this.ValueToString;
                            }
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    case "time":
                        try
                        {
                            if (this.Mapping.Base.ValueFormat.Length > 0)
                            {
                                value = ((DateTime)this.Value).ToString(this.Mapping.Base.ValueFormat);
                            }
                            else
                            {
                                value = this.ValueToString;
                            }
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    default:
                        value = this.ValueToString;
                        break;
                         

                }
            }
            return value;
        }


       
        /// <summary>
        /// These read-only properties expose nested mapping values directly, and each throws if an
        /// object on its path is null.
        /// </summary>
        public string MappingPropertyName
        {
            get
            {
                return mapping.PropertyName;
            }
        }
        public string BaseMappingBaseEntityName
        {
            get
            {
                return Base.Mapping.BaseEntityName;
            }
        }
        /// <summary>
        /// Joins the base entity name and the base property name with a dot, so "Order" and "Total"
        /// give "Order.Total".
        /// </summary>
        public string BaseMappingFullName
        {
            get
            {
                return Base.Mapping.BaseEntityName + "." + Base.Mapping.BaseEntityPropertyName;
            }
        }
        public string MappingDataType
        {
            get
            {
                return Mapping.DataType;
            }
        }
        public string BaseMappingBaseEntityPropertyName
        {
            get
            {
                return Base.Mapping.BaseEntityPropertyName;
            }
        }
        public int MappingIdentifierPart
        {
            get
            {
                return Mapping.IdentifierPart;
            }
        }
        public string MappingBaseBaseEntityName
        {
            get
            {
                return Mapping.Base.BaseEntityName;
            }
        }

        private bool runtimeOrderFieldActive = false;
        private OrderPropertyDefaultSortOrder runtimeOrderDirection = OrderPropertyDefaultSortOrder.None;

        public bool RuntimeOrderFieldActive { get { return runtimeOrderFieldActive; } set { runtimeOrderFieldActive = value; } }
        public Silver.Configuration.OrderPropertyDefaultSortOrder RuntimeOrderDirection { get { return runtimeOrderDirection; } set { runtimeOrderDirection = value; } }
        /// <summary>
        /// Ascending gives "ASC", Descending gives "DESC", and None or any other value gives an
        /// empty string.
        /// </summary>
        public string RuntimeOrderDirectionString { get { if (RuntimeOrderDirection == OrderPropertyDefaultSortOrder.Ascending) return "ASC"; else if (RuntimeOrderDirection == OrderPropertyDefaultSortOrder.Descending) return "DESC"; return ""; } }

        private object inValues=null;

        /// <summary>
        /// Accepts null or any IEnumerable, which includes every IList. A string is enumerable and
        /// so is accepted, while a scalar such as 5 throws ArgumentException.
        /// </summary>
        public object InValues { get { return inValues; } 
            set
            {
                if(value==null||value is IList||value is IEnumerable)
                    inValues = value;
                else throw new ArgumentException("Invalid values assigned to InValues");
            }
        }

        /// <summary>
        /// Raised only by the Value setter, which also covers ValueToString assignments and
        /// SetStringToValue. Assigning this property replaces any earlier listener.
        /// </summary>
        public Action OnValueChange { get; set; }
    }
}
