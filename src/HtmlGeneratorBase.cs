/*
 * Builds a new HTML document from a template by walking the template's nodes and copying them.
 * Every attribute value and leaf element text passes through the overridable TransformValue. A
 * silverrepeater element repeats its children once per item of a data source supplied through
 * OnGetDataSource. The active repeaters sit on a stack that TransformValue overrides read to find
 * the current item. Generate must run before SaveHtml, and failures during generation are
 * collected in Errors instead of thrown.
 */
using System;
using System.Collections.Generic;
using Silver.Configuration;
using Silver.Core;
using HtmlAgilityPack;

namespace Silver.BusinessEntities
{
    public class HtmlGeneratorBase
    {
        private SilverPrint configuration;
        private HtmlDocument templateHtmlDocument = null;
        private HtmlDocument generatedHtmlDocument = null;
        private string initialDataSourceType = "";
        private string initialDataSourceName = "";

        /// <summary>
        /// Pushed when a repeater starts and popped when it ends, so during traversal the top is
        /// the innermost active repeater.
        /// </summary>
        private Stack<SilverRepeater> silverRepeaterStack = new Stack<SilverRepeater>();

        /// <summary>
        /// Never cleared, so errors from an earlier Generate also make later calls return false.
        /// </summary>
        private Errors errors = new Errors();
        
        /// <summary>
        /// Handlers receive the repeater in the event arguments; a repeater whose DataSource is
        /// still null afterwards produces no output.
        /// </summary>
        public event SilverRepeaterEventHandler OnGetDataSource;

        public HtmlGeneratorBase(SilverPrint configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Loads the template from the given path and rebuilds it into a fresh document, replacing
        /// any earlier result. Load or traversal exceptions are added to Errors, and the return
        /// value is true only when Errors is empty, counting errors from previous calls.
        /// </summary>
        public bool Generate(string templateHtmlPath)
        {
            try
            {
                templateHtmlDocument = new HtmlDocument();
                templateHtmlDocument.Load(templateHtmlPath);
                generatedHtmlDocument = new HtmlDocument();
                TraverseNodes(templateHtmlDocument.DocumentNode.ChildNodes, generatedHtmlDocument);
            }
            catch (Exception exception)
            {
                errors.Add(new Error("HtmlGenerateBase.Generate: " + exception.Message));
            }
            return errors.Count == 0;
        }

        /// <summary>
        /// Does nothing when no handler is attached, leaving the repeater without data.
        /// </summary>
        public virtual void GetDataSource(SilverRepeater silverRepeater)
        {
            if (OnGetDataSource != null)
            {
                SilverRepeaterEventArgs eventArgs = new SilverRepeaterEventArgs();
                eventArgs.SilverRepeater = silverRepeater;
                OnGetDataSource(this, eventArgs);
            } 
        }

        /// <summary>
        /// Identity transformation: returns the value unchanged and reports it as not HTML;
        /// HtmlGenerator overrides it.
        /// </summary>
        public virtual string TransformValue(string value, out bool isHtmlValue)
        {
            isHtmlValue = false;
            return value;
        }

        /// <summary>
        /// Requires Generate to have run first; before that the generated document field is null.
        /// </summary>
        public bool SaveHtml(string htmlPath)
        {
            bool result = true;
            generatedHtmlDocument.Save(htmlPath);
            return result;
        }

        public bool SaveHtml(System.IO.Stream htmlStream)
        {
            bool result = true;
            generatedHtmlDocument.Save(htmlStream);
            return result;
        }

        /// <summary>
        /// When InitialDataSourceType and InitialDataSourceName are both set and a handler is
        /// attached, the whole template is emitted once per item of that data source, with its
        /// repeater at the bottom of the stack. If that repeater gets no DataSource, nothing is
        /// emitted; without the initial settings the template is emitted once.
        /// </summary>
        private void TraverseNodes(HtmlNodeCollection nodes, HtmlDocument parentDoc)
        {
            if (initialDataSourceType.Length > 0 && initialDataSourceName.Length > 0 && OnGetDataSource != null && OnGetDataSource.GetInvocationList().Length > 0)
            {
                SilverRepeater silverRepeater = new SilverRepeater(initialDataSourceType, initialDataSourceName);
                GetDataSource(silverRepeater);
                // Pushed before enumerating so TransformValue can reach the current item through
                // the stack, and popped after the last item.
                silverRepeaterStack.Push(silverRepeater);
                if (silverRepeater.DataSource != null)
                {
                    foreach (object o in silverRepeater)
                    {
                        TraverseNodes(nodes, null, parentDoc);
                    }
                }
                silverRepeaterStack.Pop();
            }
            else
            {
                TraverseNodes(nodes, null, parentDoc);
            }
        }

        /// <summary>
        /// Copies nodes as children of nodParent, or as top-level nodes of parentDoc when nodParent
        /// is null. Comments and non-empty text nodes are copied without transformation, and
        /// elements are rebuilt. Only attribute values and the text of elements without element
        /// children go through TransformValue.
        /// </summary>
        private void TraverseNodes(HtmlNodeCollection nodes, HtmlNode nodParent, HtmlDocument parentDoc)
        {
            bool isHtmlValue = false;
            foreach (HtmlNode node in nodes)
            {
                HtmlNode newnode = null;
                switch (node.NodeType)
                {
                    case HtmlNodeType.Document:
                        HtmlNode htmlNode = new HtmlNode(node.NodeType, parentDoc, 0);
                        break;
                    case HtmlNodeType.Comment:
                        newnode = parentDoc.CreateComment(node.InnerText);
                        break;
                    case HtmlNodeType.Text:
                        if (node.InnerText.Length > 0)
                        {
                            newnode = HtmlNode.CreateNode(node.InnerText);
                        }
                        break;
                    case HtmlNodeType.Element:
                        // A silverrepeater tag itself is never copied. With a datasource attribute
                        // and at least one element child, its children are emitted under the same
                        // parent once per item; lacking either, it and its content produce
                        // nothing.
                        if (node.Name == "silverrepeater")
                        {
                            if (node.Attributes["datasource"] == null)
                            {
                            }
                            else if (HasChildNodes(node, HtmlNodeType.Element))
                            {
                                string dataSource = node.Attributes["datasource"].Value;
                                SilverRepeater silverRepeater = new SilverRepeater(dataSource);
                                GetDataSource(silverRepeater);
                                silverRepeaterStack.Push(silverRepeater);
                                if (silverRepeater.DataSource != null)
                                {
                                    foreach (object o in silverRepeater)
                                    {
                                        // Passing nodParent rather than a new node flattens the
                                        // repeater, e.g. a repeater inside a table body with one
                                        // tr child and three items yields three tr rows directly
                                        // in the table body.
                                        TraverseNodes(node.ChildNodes, nodParent, parentDoc);
                                    }
                                }
                                silverRepeaterStack.Pop();
                            }
                        }
                        else
                        {
                            newnode = parentDoc.CreateElement(node.Name);
                            if (node.Attributes != null)
                            {
                                foreach (HtmlAttribute att in node.Attributes)
                                {
                                    HtmlAttribute newatt = parentDoc.CreateAttribute(att.Name);
                                    // Each attribute value is transformed on its own; the
                                    // isHtmlValue result is not used for attributes.
                                    newatt.Value = TransformValue(att.Value, out isHtmlValue);
                                    newnode.Attributes.Append(newatt);
                                }
                            }
                            // An element with at least one element child is recursed into, so its
                            // text nodes are copied untransformed; only elements without element
                            // children have their whole text transformed as one value.
                            if (HasChildNodes(node, HtmlNodeType.Element)) TraverseNodes(node.ChildNodes, newnode, parentDoc);
                            else
                            {
                                isHtmlValue = false;
                                string value = TransformValue(node.InnerText, out isHtmlValue);
                                // An empty transformed value leaves the new element with no
                                // content.
                                if (value.Length > 0)
                                {
                                    // Values that are no HTML are written as text, the template's
                                    // own entities read as the characters they stand for. Textarea
                                    // and HTML values are inserted as markup, with newlines turned
                                    // into <br />.
                                    if (isHtmlValue == false) value = System.Net.WebUtility.HtmlEncode(HtmlEntity.DeEntitize(value));
                                    if (node.Name.ToLower() == "textarea" || isHtmlValue == true)
                                    {
                                        // The newline replacement runs after encoding, so the
                                        // inserted <br /> tags stay markup, e.g. a textarea value
                                        // "a<b", newline, "c" becomes a&lt;b<br />c.
                                        value = value.Replace(Environment.NewLine, "<br />");
                                        newnode.InnerHtml = value;
                                    }
                                    else
                                    {
                                        newnode.AppendChild(HtmlNode.CreateNode(value));
                                    }
                                }
                            }
                        }
                        break;
                }
                if (newnode != null)
                {
                    if (nodParent != null) nodParent.AppendChild(newnode);
                    else parentDoc.DocumentNode.AppendChild(newnode);
                }
            }
        }

        /// <summary>
        /// Checks direct children only; a match deeper down does not count.
        /// </summary>
        private bool HasChildNodes(HtmlNode node, HtmlNodeType nodeType)
        {
            if (node.HasChildNodes)
            {
                foreach (HtmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == nodeType) return true;
                }
            }
            return false;
        }

        public SilverPrint Configuration
        {
            get { return configuration; }
        }

        public string InitialDataSourceType
        {
            get { return initialDataSourceType; }
            set { initialDataSourceType = value; } 
        }
        public string InitialDataSourceName
        {
            get { return initialDataSourceName; }
            set { initialDataSourceName = value; } 
        }

        public Stack<SilverRepeater> SilverRepeaterStack
        {
            get { return silverRepeaterStack; }
        }

        public HtmlDocument GeneratedHtmlDocument
        {
            get { return generatedHtmlDocument; }
        }

        public Errors Errors
        {
            get { return errors; }
        }
    }
}
