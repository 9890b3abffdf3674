/*
 * Shows values the configuration evaluates on CustomerCard entities. It covers defaults filled on
 * add, the security pre-check on fetch, default search values, a configured method, and the call
 * cache, which it proves by calling a counter twice. It then renders an HTML page and an XML
 * export from templates in the Templates folder beside the binary, reading parts of each result
 * back. Evaluate tries a basement call, an entity property, a session property and finally a
 * constant, stopping at the first that succeeds. Html and Xml give each repeater its data through
 * the OnGetDataSource event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Example
{
    /// <summary>
    /// The output jobs: basement calls and evaluated values (defaults, pre-check, method, search defaults,
    /// call cache) on the CustomerCard entity, then an HTML page and an XML export from the templates.
    /// </summary>
    public static class OutputJobs
    {
        public const string Plugin = "Silver.Basement.Example.dll|";

        public static void Run(Host host)
        {
            // Set before any card is added, so any default the configuration draws from the
            // session already sees it.
            host.SetSessionProperty("Email", "user1@example.org");
            List<IBusinessEntity> countries = new List<IBusinessEntity>();
            foreach (string[] country in new[] { new[] { "DE", "Germany" }, new[] { "FR", "France" } })
            {
                OleDbJobs.Add(host, "Country", "Code", country[0], "Name", country[1]);
                // The countries are fetched again after the add, and these fetched entities become
                // the rows of the HTML countries table.
                countries.Add(host.Fetch("Country", country[0]));
            }

            // Name, CountryCode, Email and CreatedOn are not given, so the values printed next are
            // what the configuration filled in.
            BusinessEntity added = OleDbJobs.Add(host, "CustomerCard", "Balance", 100, "Active", true);
            Program.Print("defaults", "Name '" + added.Property("Name").ValueToString + "', country " + added.Property("CountryCode").ValueToString
                + ", e-mail " + added.Property("Email").ValueToString + ", created " + added.Property("CreatedOn").ValueToString);
            BusinessEntity beta = OleDbJobs.Add(host, "CustomerCard", "Name", "Beta", "Email", "beta@example.org", "Balance", 20, "Active", true);
            // Gamma's balance is -5. CustomerRules.IsBlocked returns true for balance < 0, so
            // Gamma is the card the pre-check is expected to block, while Beta with 20 is not.
            BusinessEntity gamma = OleDbJobs.Add(host, "CustomerCard", "Name", "Gamma", "Balance", -5);

            BusinessEntity card = host.Fetch("CustomerCard", beta.KeyProperty.ValueToString);
            Program.PrintErrors("precheck", card.Errors);
            Program.Print("precheck", "Beta readable: " + card.Property("Name").ValueToString + ", balance " + card.Property("Balance").ValueToString);
            BusinessEntity blocked = host.Fetch("CustomerCard", gamma.KeyProperty.ValueToString);
            // Both Errors and SecurityMessages are printed, since a blocked fetch may report
            // through either.
            Program.Print("precheck", "Gamma: " + string.Join(", ", blocked.Errors.ConvertAll(p => p.Message)) + " / "
                + string.Join(", ", blocked.SecurityMessages.ConvertAll(p => p.Message)));

            card.PrepareDefaultSearchValues();
            Program.Print("search", "defaults: country " + card.Property("CountryCode").DefaultSearchValue + ", e-mail "
                + card.Property("Email").DefaultSearchValue + ", balance " + card.Property("Balance").DefaultSearchValue);

            // A separate fetch, so Review changes this copy only and card stays as fetched for the
            // HTML and XML below; nothing saves the result.
            BusinessEntity reviewed = host.Fetch("CustomerCard", beta.KeyProperty.ValueToString);
            reviewed.ExecuteMethod("Review");
            Program.PrintErrors("method", reviewed.Errors);
            Program.Print("method", "Review: " + reviewed.Property("Name").ValueToString + ", balance " + reviewed.Property("Balance").ValueToString
                + ", e-mail " + reviewed.Property("Email").ValueToString + ", secret " + reviewed.Property("Secret").ValueToString);

            string call = "Basement:" + Plugin + "CustomerRules.NextNumber()";
            // NextNumber increments a static counter on each real call, so a second value equal to
            // the first means the cached answer was reused. The cache entry is matched by its
            // exact query string.
            object first = Evaluate(card, call).Value;
            object second = Evaluate(card, call).Value;
            Program.Print("cache", "NextNumber() gave " + first + " then " + second + ", asked "
                + card.GlobalBasementCallCache.Find(p => p.Query == call).Counter + " times");

            string html = Path.Combine(Path.GetTempPath(), "silver-example-card.html");
            HtmlGenerator generator = Html(host, card, countries, html);
            Program.PrintErrors("html", generator.Errors);
            // XPath picks the greeting paragraph and the last row of the countries table from the
            // generated document.
            Program.Print("html", "saved to " + html + ": " + generator.GeneratedHtmlDocument.DocumentNode.SelectSingleNode("//p[@class='greeting']").OuterHtml
                + ", last country " + generator.GeneratedHtmlDocument.DocumentNode.SelectSingleNode("//table[@class='countries']//tr[last()]").OuterHtml);

            string xml = Path.Combine(Path.GetTempPath(), "silver-example-customers.xml");
            // Exports Beta and a freshly fetched copy of the card that was added with defaults.
            XmlExport export = Xml(host, new List<IBusinessEntity> { card, host.Fetch("CustomerCard", added.KeyProperty.ValueToString) }, xml);
            Program.PrintErrors("xml", export.Errors);
            XmlDocument saved = new XmlDocument();
            saved.Load(xml);
            // The count is the number of child nodes of the root element; the first Name and
            // Printed and the last Greeting show values filled from the template.
            Program.Print("xml", "saved to " + xml + ": " + saved.DocumentElement.ChildNodes.Count + " customers, first " + saved.SelectSingleNode("//Customer/Name").OuterXml
                + " " + saved.SelectSingleNode("//Customer/Printed").OuterXml + ", last " + saved.SelectSingleNode("//Customer[last()]/Greeting").OuterXml);
        }

        /// <summary>
        /// One value the way the entity's configuration has it evaluated: basement call, property, session, constant.
        /// </summary>
        public static ValueEvaluator Evaluate(IBusinessEntity entity, string expression)
        {
            ValueEvaluator evaluator = new ValueEvaluator(new ValueEvaluatorContext(entity), "Output: ");
            // The && chain stops at the first method that returns true, so the expression becomes
            // a constant only when it is neither a basement call, an entity property nor a session
            // property.
            if (!evaluator.EvaluateBasementCall(expression, "", "") && !evaluator.EvaluateBusinessEntityProperty(expression)
                && !evaluator.EvaluateSecurityProperty(expression))
            {
                evaluator.EvaluateConstant(expression);
            }
            // The evaluator itself is returned so the caller can read Value as well as anything
            // else it recorded.
            return evaluator;
        }

        /// <summary>
        /// The customer card page: the customer repeats once, the countries once each.
        /// </summary>
        public static HtmlGenerator Html(Host host, IBusinessEntity customer, List<IBusinessEntity> countries, string path)
        {
            HtmlGenerator generator = new HtmlGenerator(new SilverPrint());
            generator.SessionSecurityProperties = host.SecurityProperties;
            generator.AddPlaceHolder("title", "Customer card");
            // The repeater named "Customer" gets a one-entity list with the customer, and any
            // other repeater gets the country list.
            generator.OnGetDataSource += (sender, args) => args.SilverRepeater.DataSource = args.SilverRepeater.DataSourceName == "Customer" ? new List<IBusinessEntity> { customer } : countries;
            // The page is saved only if Generate succeeds; the generator is returned either way so
            // its Errors can be printed.
            if (generator.Generate(Path.Combine(AppContext.BaseDirectory, "Templates", "CustomerCard.html")))
            {
                generator.SaveHtml(path);
            }
            return generator;
        }

        /// <summary>
        /// Exports the given customers to an XML file through the Customers.xml template. Every
        /// repeater receives the same customer list, and basement calls in the template resolve
        /// against the OleDB domain identified as ExampleDb.
        /// </summary>
        public static XmlExport Xml(Host host, List<IBusinessEntity> customers, string path)
        {
            XmlExport export = new XmlExport(new SilverExport { basementDomain = "OleDB", basementIdentifier = "ExampleDb" });
            export.SessionSecurityProperties = host.SecurityProperties;
            export.OnGetDataSource += (sender, args) => args.SilverRepeater.DataSource = customers;
            // The result of Export is not checked here; failures surface through export.Errors,
            // which the caller prints.
            export.Export(Path.Combine(AppContext.BaseDirectory, "Templates", "Customers.xml"), path);
            return export;
        }
    }
}
