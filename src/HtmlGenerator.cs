/*
 * Fills an HTML template with values by overriding HtmlGeneratorBase's TransformValue, which is
 * called for every attribute value and every leaf element's text during the template walk. Values
 * are recognised by prefix: session security properties, properties of the entity behind the
 * current repeater, the repeater's position, Basement calls answered through a cache, and
 * bracketed placeholders registered with AddPlaceHolder. Anything else goes to the base
 * implementation, which returns it unchanged. SettingsDocument and SessionSecurityProperties
 * should be set before generating, since the session and Basement branches read them.
 */
using System;
using System.Collections.Generic;
using Silver.Configuration;
using System.Xml;
using HtmlAgilityPack;

namespace Silver.BusinessEntities
{
    public class HtmlGenerator : HtmlGeneratorBase
    {
        #region private/protected member variables
        /// <summary>
        /// Passed to every Basement cache lookup; it stays null unless set through
        /// SettingsDocument.
        /// </summary>
        XmlDocument settingsDocument = null;
        private BusinessEntityProperties sessionSecurityProperties = null;
        SilverDataFormatter dataFormatter = new SilverDataFormatter();
        /// <summary>
        /// Shared by all Basement values that do not read entity properties, for as long as this
        /// generator lives.
        /// </summary>
        SilverBasementCallCache basementCallCache = new SilverBasementCallCache();
        /// <summary>
        /// Keys are stored in the bracketed, upper-case form built by AddPlaceHolder.
        /// </summary>
        Dictionary<string, string> dicPlaceholders = new Dictionary<string, string>();
        #endregion

        #region constructors
        public HtmlGenerator(SilverPrint configuration)
            : base(configuration)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Example: AddPlaceHolder("title", "Report") stores the key [TITLE]. Replacement later is
        /// case-sensitive, so a template must write [TITLE], not [title]. Registering the same
        /// placeholder twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void AddPlaceHolder(string placeholder, string value)
        {
            dicPlaceholders.Add("[" + placeholder.ToUpper() + "]", value);
        }
        #endregion

        #region public virtual
        /// <summary>
        /// Prefixes are tested in this order and only the first match applies, so a value such as
        /// BusinessEntityProperty:[X] is never treated as a placeholder. When a branch finds
        /// nothing, the original string is returned with its prefix. isHtmlValue becomes true only
        /// for a non-lookup entity property whose input control is SilverHtmlBox, or when the base
        /// implementation sets it.
        /// </summary>
        public override string TransformValue(string value, out bool isHtmlValue)
        {
            string result = value;
            isHtmlValue = false;

            if (value.StartsWith("SilverSession."))
            {
                // The remainder is matched against the mapped property names of the session
                // properties; without SessionSecurityProperties the value is returned as written.
                string securityPropertyName = value.Replace("SilverSession.", "");
                if (sessionSecurityProperties != null)
                {
                    BusinessEntityProperty property = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
                    if (property != null)
                    {
                        result = dataFormatter.FormatValue(property);
                    }
                }
            }
            else if (value.StartsWith("BusinessEntityProperty:"))
            {
                /* 
                 * example: <input type="text" name="[UserName]" value="BusinessEntityProperty:UserName" /> 
                 * 
                 * or (lookup connected property):
                 * example: <input type="text" name="[CreatedBy.UserName]" value="BusinessEntityProperty:CreatedByLookup" /> 
                 * 
                 */

                string propertyName = value.Replace("BusinessEntityProperty:", "");
                BusinessEntityProperty property = null;

                bool lookup = propertyName.EndsWith("Lookup");
                if (lookup)
                {
                    // Strips the six characters of "Lookup", e.g. CreatedByLookup becomes
                    // CreatedBy, and the property's LookUpValue is returned instead of its
                    // formatted value.
                    propertyName = propertyName.Substring(0, propertyName.Length - 6);
                }

                // Stack<T> enumerates from the most recently pushed repeater outward, so the
                // innermost repeater whose entity has the property wins; outer repeaters are
                // searched only when inner ones lack it.
                foreach (SilverRepeater silverRepeater in SilverRepeaterStack)
                {
                    IBusinessEntity businessEntity = GetBusinessEntity(silverRepeater);
                    if (businessEntity != null)
                    {
                        property = businessEntity.Property(propertyName);
                        if (property != null)
                        {
                            /* property found */
                            if (lookup)
                            {
                                // A null lookup value gives an empty string rather than the raw
                                // value.
                                result = (property.LookUpValue != null ? property.LookUpValue.ToString() : "");
                            }
                            else
                            {
                                result = dataFormatter.FormatValue(property);
                                isHtmlValue = (property.Mapping.Input.ControlType == "SilverHtmlBox");
                            }

                            break;
                        }
                    }
                }
            }
            else if (value.StartsWith("SilverRepeater:"))
            {
                // Only DataSourcePosition is supported, read from the innermost repeater; outside
                // any repeater, or with another name, the raw value is returned.
                if (SilverRepeaterStack.Count > 0)
                {
                    string name = value.Replace("SilverRepeater:", "");
                    if (name == "DataSourcePosition")
                    {
                        result = SilverRepeaterStack.Peek().DataSourcePosition.ToString();
                    }
                }
            }
            else if (value.StartsWith("Basement:"))
            {
                // Basement values need an enclosing repeater: the innermost repeater's entity
                // supplies the context and its configured solution name; an invalid call leaves
                // the raw value.
                if (SilverRepeaterStack.Count > 0)
                {
                    IBusinessEntity businessEntity = GetBusinessEntity(SilverRepeaterStack.Peek());
                    if (businessEntity != null)
                    {
                        Silver.Basement.BasementCallConstruction basementCall = new Silver.Basement.BasementCallConstruction(value);
                        if (basementCall.Valid)
                        {
                            // The full value string is the cache key, so identical calls within
                            // one run are answered from the cache; a call that reads the entity's
                            // properties is kept in that entity's own cache.
                            object basementValue = (value.Contains("BusinessEntityProperty:") ? businessEntity.EntityBasementCallCache : basementCallCache).GetValue(value, settingsDocument, sessionSecurityProperties, businessEntity, "", "", businessEntity.Configuration.SolutionName);
                            result = (basementValue != null ? basementValue.ToString() : "");
                        }
                    }
                }
            }
            else if (value.StartsWith("BasementCall:"))
            {
                // Tested before the placeholder branch, so a BasementCall value containing
                // brackets goes to the base implementation without placeholder replacement.
                result = base.TransformValue(value, out isHtmlValue);
            }
            else if (value.Contains('[') && value.Contains(']'))
            {
                result = value;
                // Each registered placeholder is replaced wherever it occurs; brackets matching no
                // key stay, e.g. "[TITLE] [X]" with only TITLE registered keeps "[X]".
                foreach (KeyValuePair<string, string> placeholder in dicPlaceholders)
                {
                    result = result.Replace(placeholder.Key, placeholder.Value);

                }
            }
            else
            {
                result = base.TransformValue(value, out isHtmlValue);
            }

            return result;
        }
        #endregion


        #region private methods
        /// <summary>
        /// Chooses by the runtime type's exact simple name, so an object of a class derived from
        /// BusinessEntity under another name yields null, as does a null item. A
        /// SilverBusinessEntity is unwrapped to its Data.
        /// </summary>
        private IBusinessEntity GetBusinessEntity(SilverRepeater silverRepeater)
        {
            object dataSourceItem = silverRepeater.DataSourceItem;
            IBusinessEntity result = null;

            if (dataSourceItem != null)
            {
                switch (dataSourceItem.GetType().Name)
                {
                    case "BusinessEntity":
                    case "IBusinessEntity":
                        result = (IBusinessEntity)dataSourceItem;
                        break;
                    case "SilverBusinessEntity":
                        result = ((SilverBusinessEntity)dataSourceItem).Data;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }
        #endregion

        #region public properties
        public XmlDocument SettingsDocument
        {
            get { return this.settingsDocument; }
            set { this.settingsDocument = value; }
        }

        public BusinessEntityProperties SessionSecurityProperties
        {
            get { return sessionSecurityProperties; }
            set { sessionSecurityProperties = value; }
        }

        public SilverBasementCallCache BasementCallCache
        {
            get { return basementCallCache; }
        }

        public SilverDataFormatter DataFormatter
        {
            get { return dataFormatter; }
            set { this.dataFormatter = value; }
        }
        #endregion
    }
}
