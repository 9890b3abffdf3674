/*
 * Produces a new XML document by walking a template. It copies the XML declaration and elements,
 * sends attribute values and text-only element content through the virtual TransformValue, and
 * expands each SilverRepeater element once per item of its data source. Data sources are supplied
 * by OnGetDataSource handlers. Active repeaters are kept on a stack that subclasses read while
 * transforming values. Errors are collected in Errors instead of being thrown, and Export catches
 * exceptions from loading, traversal and saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Silver.Core;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
   public class XmlExportBase
   {
      private SilverExport configuration;
      private XmlDocument xmlTemplateDocument = null;
      private XmlDocument xmlExportDocument = null;
      private String initialDataSourceType = "";
      private String initialDataSourceName = "";
      /// <summary>
      /// The top is the innermost repeater being expanded. Pushes and pops are paired around each
      /// expansion.
      /// </summary>
      private Stack<SilverRepeater> silverRepeaterStack = new Stack<SilverRepeater>();
      private Errors errors = new Errors();

      public XmlExportBase(SilverExport configuration)
      {
         this.configuration = configuration;
      }

      /// <summary>
      /// Returns the export document even when an error was caught, possibly partly filled. If
      /// loading fails, the document is not yet replaced, so the previous result (null on first
      /// use) is returned.
      /// </summary>
      public XmlDocument Export(String xmlTemplatePath)
      {
         try
         {
            xmlTemplateDocument = new XmlDocument();
            xmlTemplateDocument.Load(xmlTemplatePath);

            xmlExportDocument = new XmlDocument();

            TraverseNodes(xmlTemplateDocument.ChildNodes, xmlExportDocument);
         }
         catch(Exception ex)
         {
            Errors.Add(new Error("XmlExportBase.Export: " + ex.Message));
         }

         return xmlExportDocument;
      }

      public void Export(String xmlTemplatePath, String xmlExportPath)
      {
         try
         {
            xmlTemplateDocument = new XmlDocument();
            xmlTemplateDocument.Load(xmlTemplatePath);

            xmlExportDocument = new XmlDocument();

            TraverseNodes(xmlTemplateDocument.ChildNodes, xmlExportDocument);

            // Saving is skipped for a null or empty path, in which case the document is only
            // built.
            if (xmlExportPath != null && xmlExportPath.Length > 0)
            {
               xmlExportDocument.Save(xmlExportPath);
            }
         }
         catch (Exception ex)
         {
            Errors.Add(new Error("XmlExportBase.Export: " + ex.Message));
         }
      }

      public event SilverRepeaterEventHandler OnGetDataSource;

      /// <summary>
      /// Handlers are expected to attach the data source to the repeater. With no handler, the
      /// repeater keeps no data source.
      /// </summary>
      public virtual void GetDataSource(SilverRepeater silverRepeater)
      {
         if (OnGetDataSource != null)
         {
            SilverRepeaterEventArgs args = new SilverRepeaterEventArgs();
            args.SilverRepeater = silverRepeater;
            OnGetDataSource(this, args);
         }
      }

      /// <summary>
      /// The base version leaves every value unchanged.
      /// </summary>
      public virtual String TransformValue(String value)
      {
         return value;
      }

      /// <summary>
      /// When both initial data source parts are set and a handler is attached, the whole template
      /// is wrapped in an outer repeater and traversed once per item of that source. With a null
      /// source it is traversed once.
      /// </summary>
      private void TraverseNodes(XmlNodeList nodes, XmlDocument parentDoc)
      {
         if (initialDataSourceType.Length > 0 && initialDataSourceName.Length > 0
            && OnGetDataSource != null && OnGetDataSource.GetInvocationList().Length > 0)
         {
            SilverRepeater silverRepeater = new SilverRepeater(initialDataSourceType, initialDataSourceName);
            GetDataSource(silverRepeater);
            silverRepeaterStack.Push(silverRepeater);
            if (silverRepeater.DataSource != null)
            {
               foreach (Object dataSourceItem in silverRepeater)
               {
                  TraverseNodes(nodes, null, parentDoc);
               }
            }
            else
            {
               TraverseNodes(nodes, null, parentDoc);
            }
            silverRepeaterStack.Pop();
         }
         else
         {
            TraverseNodes(nodes, null, parentDoc);
         }
      }

      /// <summary>
      /// Copies nodes into parentDoc, under nodParent or at document level when it is null. Only
      /// declarations and elements are handled; comments, processing instructions, CDATA and the
      /// text of mixed-content elements are not copied.
      /// </summary>
      private void TraverseNodes(XmlNodeList nodes, XmlNode nodParent, XmlDocument parentDoc)
      {
         foreach (XmlNode xmlNodeItem in nodes)
         {

            switch (xmlNodeItem.NodeType)
            {
               case XmlNodeType.XmlDeclaration:
                  {
                     String version = "1.0";
                     String encoding = "UTF-8";
                     if (xmlNodeItem.Attributes != null)
                     {
                        if (xmlNodeItem.Attributes["version"] != null)
                           version = xmlNodeItem.Attributes["version"].Value;
                        if (xmlNodeItem.Attributes["encoding"] != null)
                           encoding = xmlNodeItem.Attributes["encoding"].Value;
                     }
                     XmlDeclaration xmlDeclaration = parentDoc.CreateXmlDeclaration(version, encoding, string.Empty);
                     // The declaration's text is copied from the template after creation.
                     xmlDeclaration.InnerText = xmlNodeItem.InnerText;
                     parentDoc.AppendChild(xmlDeclaration);
                     break;
                  }
               case XmlNodeType.Element:
                  {
                     bool repeaterNode = false;
                     if (xmlNodeItem.Name == "SilverRepeater")
                     {
                        if (xmlNodeItem.Attributes != null && xmlNodeItem.Attributes["dataSource"] != null)
                        {
                           if (this.HasChildNodes(xmlNodeItem, XmlNodeType.Element))
                           {
                              String dataSource = xmlNodeItem.Attributes["dataSource"].Value;
                              SilverRepeater silverRepeater = new SilverRepeater(dataSource);
                              GetDataSource(silverRepeater);
                              // Pushed before the children are processed so that TransformValue
                              // sees this repeater on top while its children are expanded. The
                              // loop variable is unused and values are read from the repeater on
                              // the stack.
                              silverRepeaterStack.Push(silverRepeater);
                              if (silverRepeater.DataSource != null)
                              {
                                 foreach (Object dataSourceItem in silverRepeater)
                                 {
                                    // The children go straight into the current parent, so the
                                    // SilverRepeater element itself never appears in the output.
                                    TraverseNodes(xmlNodeItem.ChildNodes, nodParent, parentDoc);
                                 }
                                 repeaterNode = true;
                              }
                              silverRepeaterStack.Pop();
                           }
                           else
                           {
                              errors.Add(new Error("XmlExport: Template attribute 'dataSource' expected."));
                           }
                        }
                     }
                     // A SilverRepeater whose data source stayed null, or that has no element
                     // children, falls through here and is copied as an ordinary element.
                     if (!repeaterNode)
                     {
                        XmlNode xmlNodeClone = parentDoc.CreateElement(xmlNodeItem.Name);
                        if (xmlNodeItem.Attributes != null)
                        {
                           foreach (XmlAttribute attr in xmlNodeItem.Attributes)
                           {
                              XmlAttribute xmlAttr = parentDoc.CreateAttribute(attr.Name);
                              xmlAttr.Value = TransformValue(attr.Value);
                              xmlNodeClone.Attributes.Append(xmlAttr);
                           }
                        }
                        // Elements with element children are recursed into. Otherwise the whole
                        // inner text is transformed as one value.
                        if (this.HasChildNodes(xmlNodeItem, XmlNodeType.Element))
                           TraverseNodes(xmlNodeItem.ChildNodes, xmlNodeClone, parentDoc);
                        else
                           xmlNodeClone.InnerText = TransformValue(xmlNodeItem.InnerText);
                        if (nodParent != null)
                           nodParent.AppendChild(xmlNodeClone);
                        else
                           parentDoc.AppendChild(xmlNodeClone);
                     }
                     break;
                  }
            }
         }
      }

      /// <summary>
      /// True if any direct child has the given node type. Deeper descendants are not checked.
      /// </summary>
      private bool HasChildNodes(XmlNode node, XmlNodeType nodeType)
      {
         if (node.HasChildNodes)
         {
            foreach (XmlNode xmlNode in node.ChildNodes)
            {
               if (xmlNode.NodeType == nodeType) return true;
            }
         }
         return false;
      }

      public SilverExport Configuration
      {
         get{
            return configuration;
         }
      } 

      public String InitialDataSourceType
      {
         get
         {
            return initialDataSourceType;
         }
         set
         {
            initialDataSourceType = value;
         }
      }
      public String InitialDataSourceName
      {
         get
         {
            return initialDataSourceName;
         }
         set
         {
            initialDataSourceName = value;
         }
      }

      public Stack<SilverRepeater> SilverRepeaterStack
      {
         get
         {
            return silverRepeaterStack;
         }
      }

      public Errors Errors
      {
         get
         {
            return errors;
         }
      }
   }
}
