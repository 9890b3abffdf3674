/*
 * Extends the template exporter so that placeholder values in template attributes and element text
 * are replaced with live data. Session security properties come from "SilverSession.", current
 * business entity properties from "BusinessEntityProperty:", repeater positions from
 * "SilverRepeater:", and basement call results from "Basement:". Business entities are taken from
 * the items of the repeaters currently on the base class's stack. SettingsDocument and
 * SessionSecurityProperties should be set before exporting; otherwise session lookups record
 * errors. Problems are added to the inherited Errors list, and the placeholder text is then left
 * unchanged in the output.
 */
using System;
using System.Linq;
using System.Xml;
using Silver.Core;
using Silver.Configuration;
using Silver.Security;
using Silver.BusinessEntities;
using Silver.Basement;

namespace Silver.BusinessEntities
{
   public class XmlExport : XmlExportBase
   {
      private XmlDocument settingsDocument = null;
      private BusinessEntityProperties sessionSecurityProperties = null;
      /// <summary>
      /// Shared by all "Basement:" values that do not read entity properties, for the life of this
      /// exporter.
      /// </summary>
      private SilverBasementCallCache basementCallCache = new SilverBasementCallCache();

      public XmlExport(SilverExport configuration) : base(configuration)
      {

      }

      /// <summary>
      /// Called by the base traversal for every attribute value and every text-only element.
      /// Anything that is not one of these placeholders goes to the base version.
      /// </summary>
      public override String TransformValue(String value)
      {
         String expressionString = value;

         if (value.StartsWith("SilverSession."))
         {
            String securityPropertyName = value.Replace("SilverSession.", "");
            if (sessionSecurityProperties != null)
            {
               BusinessEntityProperty securityProperty = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == securityPropertyName);
               if (securityProperty != null)
               {
                  expressionString = Silver.Core.Utils.XmlEncode(securityProperty.Value, securityProperty.Mapping.DataType);
               }
               else
               {
                  Errors.Add(new Error("SecurityProperty [" + securityPropertyName + "] not found"));
               }
            }
            else
            {
               Errors.Add(new Error("No securitycontext provided"));
            }
         }
         else if (value.StartsWith("BusinessEntityProperty:"))
         {
            String propertyName = value.Replace("BusinessEntityProperty:", "");
            BusinessEntityProperty businessEntityProperty = null;
            // A "Lookup" suffix asks for the property's lookup value.
            // "BusinessEntityProperty:CountryLookup" looks up "Country" (6 characters removed) and
            // returns its LookUpValue as plain text, not XML-encoded.
            bool forLookUpValue = propertyName.EndsWith("Lookup");
            if (forLookUpValue)
            {
               propertyName = propertyName.Substring(0, propertyName.Length - 6);
            }
            // Enumerating a Stack starts at the top, so the innermost repeater is searched first
            // and the first entity that has the property wins.
            foreach (SilverRepeater silverRepeater in SilverRepeaterStack)
            {
               IBusinessEntity businessEntity = this.GetBusinessEntity(silverRepeater);
               if (businessEntity != null)
               {
                  businessEntityProperty = businessEntity.FindBusinessEntityProperty(propertyName);
                  if (businessEntityProperty != null)
                  {
                     expressionString = forLookUpValue ?
                        (businessEntityProperty.LookUpValue != null ? businessEntityProperty.LookUpValue.ToString() : "") :
                        Silver.Core.Utils.XmlEncode(businessEntityProperty.Value, businessEntityProperty.Mapping.DataType);
                     break;
                  }
               }
            }
            if (businessEntityProperty == null)
            {
               Errors.Add(new Error(String.Format("XmlExport: BusinessEntityProperty '{0}' not found.", propertyName)));
            }
         }
         // SilverRepeater:DataSourcePosition
         else if (value.StartsWith("SilverRepeater:"))
         {
            // Reads the position of the innermost repeater only.
            if (SilverRepeaterStack.Count > 0)
            {
               String silverRepeaterPropertyName = value.Replace("SilverRepeater:", "");
               if (silverRepeaterPropertyName == "DataSourcePosition")
               {
                  expressionString = SilverRepeaterStack.Peek().DataSourcePosition.ToString();
               }
               else
               {
                  Errors.Add(new Error(String.Format("XmlExport: Unknown property '{0}' for SilverRepeater", silverRepeaterPropertyName)));
               }
            }
            else
            {
               Errors.Add(new Error("XmlExport: SilverRepeater out of scope"));
            }
         }
         else if (value.StartsWith("Basement:"))
         {
            // With no active repeater, the value is returned unchanged and no error is recorded.
            if (SilverRepeaterStack.Count > 0)
            {
               IBusinessEntity businessEntity = this.GetBusinessEntity(SilverRepeaterStack.Peek());
               if (businessEntity != null)
               {
                  Silver.Basement.BasementCallConstruction basementCallConstruction = new BasementCallConstruction(value);

                  // An invalid construction leaves the value unchanged, with no error added here.
                  if (basementCallConstruction.Valid)
                  {
                     // A call that reads the entity's properties is kept in that entity's own cache.
                     object basementCallEvaluateValue = (value.Contains("BusinessEntityProperty:") ? businessEntity.EntityBasementCallCache : basementCallCache).GetValue(value, settingsDocument, sessionSecurityProperties, businessEntity,
                        this.Configuration.basementDomain, this.Configuration.basementIdentifier, businessEntity.Configuration.SolutionName);
                     // The runtime type selects the encoding type, for example Int32 becomes "int"
                     // and Single becomes "float". Types not listed, such as Decimal or Int64, are
                     // encoded as "string".
                     String dataType = "string";
                     switch (basementCallEvaluateValue.GetType().Name)
                     {
                        case "Boolean": dataType = "boolean"; break;
                        case "Byte":
                        case "Int16":
                        case "Int32": dataType = "int"; break;
                        case "Double":
                        case "Single": dataType = "float"; break;
                        case "DateTime": dataType = "datetime"; break;
                        case "TimeSpan": dataType = "time"; break;
                        case "Guid": dataType = "guid"; break;
                        default: break;
                     }
                     expressionString = Silver.Core.Utils.XmlEncode(basementCallEvaluateValue, dataType);
                  }
               }
               else
               {
                  Errors.Add(new Error("XmlExport: BasementCall expected a BusinessEntity from SilverRepeater"));
               }
            }
         }
         else
         {
            expressionString = base.TransformValue(value);
         }

         return expressionString;
      }
      
      /// <summary>
      /// Takes the business entity from the repeater's current item by runtime type name. A
      /// SilverBusinessEntity is unwrapped through Data; any other item gives null.
      /// </summary>
      private IBusinessEntity GetBusinessEntity(SilverRepeater silverRepeater)
      {
         Object domainObject = silverRepeater.DataSourceItem;
         IBusinessEntity businessEntity = null;
         if (domainObject != null)
         {
            switch (domainObject.GetType().Name)
            {
               case "BusinessEntity":
               case "IBusinessEntity": businessEntity = (IBusinessEntity)domainObject; break;
               case "SilverBusinessEntity": businessEntity = ((SilverBusinessEntity)domainObject).Data; break;
               default: break;
            }
         }
         return businessEntity; 
      }

      public XmlDocument SettingsDocument
      {
         get
         {
            return settingsDocument;
         }
         set
         {
            settingsDocument = value;
         }
      }

      public BusinessEntityProperties SessionSecurityProperties
      {
         get
         {
            return sessionSecurityProperties;
         }
         set
         {
            sessionSecurityProperties = value;
         }
      }

      public SilverBasementCallCache BasementCallCache
      {
         get
         {
            return basementCallCache;
         }
      }
   }
}
