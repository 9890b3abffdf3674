/*
 * Serializes rule properties into an XmlDocument whose Properties root holds one Property element
 * per non-null entry, in list order. Each element carries four attributes read from the
 * interface's getters.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.Rules.Interfaces;

namespace Silver.Rules
{
    public class SilverBusinessRulesUtils
    {
        /// <summary>
        /// The properties as rules input:
        /// &lt;Properties&gt;&lt;Property name="" fullName="Base.Property" dataType="" value="" /&gt;...&lt;/Properties&gt;.
        /// Null entries are left out.
        /// </summary>
        public static XmlDocument GetRulesXML(List<IRuleBusinessEntityProperty> ruleBusinessEntityProperties)
        {
            XmlDocument document = new XmlDocument();
            XmlElement properties = document.CreateElement("Properties");
            document.AppendChild(properties);
            // A null list is not an error: the result is still a document with an empty Properties
            // root.
            if (ruleBusinessEntityProperties != null)
            {
                foreach (IRuleBusinessEntityProperty ruleProperty in ruleBusinessEntityProperties)
                {
                    if (ruleProperty == null)
                    {
                        continue;
                    }
                    XmlElement property = document.CreateElement("Property");
                    property.SetAttribute("name", ruleProperty.MappingPropertyName);
                    property.SetAttribute("fullName", ruleProperty.BaseMappingFullName);
                    property.SetAttribute("dataType", ruleProperty.MappingDataType);
                    // The value is copied as text with no conversion by data type, so readers must
                    // use the dataType attribute to interpret it.
                    property.SetAttribute("value", ruleProperty.ValueToString);
                    properties.AppendChild(property);
                }
            }
            return document;
        }
    }
}
