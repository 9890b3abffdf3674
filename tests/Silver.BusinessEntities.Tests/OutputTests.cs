/*
 * Checks how business entities produce values and output: defaults on a new card, each prefix the
 * ValueEvaluator accepts, basement calls and their cache, the pre-checks that decide a retrieve,
 * method execution, and the HTML and XML writers. Every test builds its own host through NewHost,
 * which puts an e-mail into the session and seeds one country row. Card then stores a customer and
 * fetches it back, so the entity under test has been through a real Fetch. The cache tests depend
 * on the order of their steps: evaluate, change a property, evaluate again, fetch, evaluate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Example;
using Silver.Basement;
using Silver.Configuration;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class OutputTests
    {
        /// <summary>
        /// Prefixed to each class name in the "Basement:" expressions below.
        /// FailingCall_GivesNoValueAndSaysWhy replaces it with a missing assembly to reach that
        /// error.
        /// </summary>
        private const string Plugin = OutputJobs.Plugin;

        /// <summary>
        /// Later asserts depend on both seeds: the session e-mail shows up as a default and through
        /// SilverSession.Email, and the DE row is what "Germany" resolves from.
        /// </summary>
        private static Host NewHost()
        {
            Host host = TestHost.Create();
            host.SetSessionProperty("Email", "user1@example.org");
            OleDbJobs.Add(host, "Country", "Code", "DE", "Name", "Germany");
            return host;
        }

        /// <summary>
        /// The card is fetched back by key rather than returned as added, so its retrieve
        /// pre-checks run. With a negative balance the fetched card has no Name (see
        /// Fetch_PreCheckCallsDecideTheRetrieve). The e-mail is the lower-cased name, so "Beta"
        /// gives the address that ExecuteMethod_ReadsEveryValueBeforeWritingAny later expects in
        /// Secret.
        /// </summary>
        private static BusinessEntity Card(Host host, string name, int balance)
        {
            BusinessEntity added = OleDbJobs.Add(host, "CustomerCard", "Name", name, "Email", name.ToLower() + "@example.org", "Balance", balance);
            return host.Fetch("CustomerCard", added.KeyProperty.ValueToString);
        }

        /// <summary>
        /// Returns the evaluator instead of its value so callers can check Value and Errors
        /// together. The boolean result of EvaluateBasementCall is dropped, and the two extra
        /// string arguments are left empty.
        /// </summary>
        private static ValueEvaluator Evaluate(IBusinessEntity entity, string expression)
        {
            ValueEvaluator evaluator = new ValueEvaluator(new ValueEvaluatorContext(entity));
            evaluator.EvaluateBasementCall(expression, "", "");
            return evaluator;
        }

        [Fact]
        public void NewCard_TakesItsDefaultsFromThePlugin()
        {
            Host host = NewHost();
            BusinessEntity card = host.NewEntity("CustomerCard");

            // An empty key on a new entity fills in the configured defaults asserted below instead
            // of loading a record.
            card.Fetch("", host.BusinessObjects, null, false, false);

            Assert.Empty(card.Errors);
            Assert.Equal("Customer of user 1", card.Property("Name").Value);
            Assert.Equal(DateTime.Today, card.Property("CreatedOn").Value);
            Assert.Equal("DE", card.Property("CountryCode").Value);
            Assert.Equal("user1@example.org", card.Property("Email").Value);
        }

        [Theory]
        [InlineData("Basement:" + Plugin + "CustomerRules.Upper(BusinessEntityProperty:Customer.Name)", "BETA")]
        [InlineData("BasementCall:" + Plugin + "CustomerRules.Bonus(int:BusinessEntityProperty:Customer.Balance)", "30")]
        [InlineData("BusinessEntityProperty:Name", "Beta")]
        [InlineData("BusinessEntity:Customer.Name", "Beta")]
        [InlineData("SilverSession.Email", "user1@example.org")]
        [InlineData("Constant:42", "42")]
        public void ValueEvaluator_ResolvesEachPrefix(string expression, string expected)
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);
            ValueEvaluator evaluator = new ValueEvaluator(new ValueEvaluatorContext(card));

            bool evaluated;
            // Each data row relies on ValueType sending its prefix to an evaluator that can
            // resolve it. Basement and BasementCall share one branch, and SilverSession.Email has
            // to reach the security branch to give the session e-mail. Anything unmatched falls
            // through to EvaluateConstant.
            switch (ValueEvaluator.ValueType(expression))
            {
                case ValueEvaluatorType.BasementCall:
                case ValueEvaluatorType.Basement:
                    evaluated = evaluator.EvaluateBasementCall(expression, "", "");
                    break;
                case ValueEvaluatorType.BusinessEntityProperty:
                    evaluated = evaluator.EvaluateBusinessEntityProperty(expression);
                    break;
                case ValueEvaluatorType.SecurityProperty:
                    evaluated = evaluator.EvaluateSecurityProperty(expression);
                    break;
                default:
                    evaluated = evaluator.EvaluateConstant(expression);
                    break;
            }

            Assert.True(evaluated);
            Assert.Empty(evaluator.Errors);
            Assert.Equal(expected, evaluator.ValueToString);
        }

        // A literal, with or without the Constant prefix, is typed by the property it is meant for.
        [Theory]
        [InlineData("int", "50", 50)]
        [InlineData("bool", "Constant:false", false)]
        [InlineData("bool", "Constant:1", true)]
        public void ValueEvaluator_TypesALiteralByItsProperty(string dataType, string expression, object expected)
        {
            // The property is built straight from a mapping and the evaluator gets a null context,
            // so only literal evaluation can succeed here.
            BusinessEntityProperty property = new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = "Value", DataType = dataType });
            ValueEvaluator evaluator = new ValueEvaluator(null);

            // The || tries EvaluateConstant first and uses EvaluateRemainder only when that fails.
            // A bare "50" therefore comes back as the int 50, and "Constant:1" for a bool comes
            // back as true.
            Assert.True(evaluator.EvaluateConstant(expression, property) || evaluator.EvaluateRemainder(expression, property));
            Assert.Empty(evaluator.Errors);
            Assert.Equal(expected, evaluator.Value);
        }

        [Fact]
        public void SetStringToValue_TakesTheConfiguredTrueTextIntoTheBaseProperty()
        {
            BusinessEntityPropertyMapping mapping = new BusinessEntityPropertyMapping { PropertyName = "Active", DataType = "boolean" };
            // The true text is set on the base mapping, so reading "Y" is expected to set the base
            // property to true, which is what the last assert checks.
            mapping.Base.BooleanTrueValue = "Y";
            BusinessEntityProperty property = new BusinessEntityProperty(mapping);

            property.SetStringToValue("Y");

            Assert.Equal(true, property.Base.Value);
        }

        [Fact]
        public void KeywordProcessor_HandsBackTheCallsValue()
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);
            object value = null;

            // The result is written back through the ref argument, not returned.
            new SilverKeywordProcessor().SetValue("Basement:" + Plugin + "CustomerRules.Upper(BusinessEntityProperty:Customer.Name)", ref value, card, "Example");

            Assert.Equal("BETA", value);
        }

        [Fact]
        public void BasementCallCache_ServesTheSecondEvaluation()
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);
            string call = "Basement:" + Plugin + "CustomerRules.NextNumber()";

            // Two separate evaluators run on the same card. The cache belongs to the card and is
            // keyed by the query text, so the second call returns the first int and the entry's
            // Counter reaches 2.
            object first = Evaluate(card, call).Value;
            object second = Evaluate(card, call).Value;

            Assert.IsType<int>(first);
            Assert.Equal(first, second);
            Assert.Equal(2, card.GlobalBasementCallCache.Find(p => p.Query == call).Counter);
        }

        [Fact]
        public void EntityDependentCall_IsCachedUntilTheNextFetch()
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);
            string call = "Basement:" + Plugin + "CustomerRules.Bonus(int:BusinessEntityProperty:Customer.Balance)";
            // Bonus turns a balance of 20 into 30 and a balance of 50 into 60.
            Assert.Equal(30, Evaluate(card, call).Value);

            // Changing Balance without a fetch does not refresh the cached entity-dependent
            // result, so the call still gives 30.
            card.Property("Balance").Value = 50;
            object beforeFetch = Evaluate(card, call).Value;
            // Refetching reloads the stored balance of 20, so Balance is set to 50 again before
            // the call is evaluated a third time, which now gives 60.
            card.Fetch(card.KeyProperty.ValueToString, host.BusinessObjects, null, false, false);
            card.Property("Balance").Value = 50;
            object afterFetch = Evaluate(card, call).Value;

            Assert.Equal(30, beforeFetch);
            Assert.Equal(60, afterFetch);
            // The entity-dependent call must not be stored in the card's global cache.
            Assert.DoesNotContain(card.GlobalBasementCallCache, p => p.Query == call);
        }

        [Theory]
        [InlineData(20, true)]
        [InlineData(-5, false)]
        public void Fetch_PreCheckCallsDecideTheRetrieve(int balance, bool readable)
        {
            Host host = NewHost();

            // Card's refetch runs the pre-check calls. A balance of 20 lets the read through. A
            // balance of -5 stops it: Name stays null and exactly one rights error and one
            // security message are recorded.
            BusinessEntity card = Card(host, "Beta", balance);

            Assert.Equal(readable ? "Beta" : null, card.Property("Name").Value);
            Assert.Equal(readable ? 0 : 1, card.Errors.FindAll(p => p.Message == "Insufficient rights").Count);
            Assert.Equal(readable ? 0 : 1, card.SecurityMessages.FindAll(p => p.Message == "Customer is blocked").Count);
        }

        [Fact]
        public void ExecuteMethod_ReadsEveryValueBeforeWritingAny()
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);

            // Secret ends up holding the card's own address while Email takes the session value,
            // which shows that every input is read before any property is written. Name is
            // upper-cased and Balance goes from 20 to 30.
            Assert.True(card.ExecuteMethod("Review"));

            Assert.Empty(card.Errors);
            Assert.Equal("BETA", card.Property("Name").Value);
            Assert.Equal(30, card.Property("Balance").Value);
            Assert.Equal("user1@example.org", card.Property("Email").Value);
            Assert.Equal("beta@example.org", card.Property("Secret").Value);
        }

        [Theory]
        [InlineData("AccessValidator.IsInternal(string:type=SilverSession.AccessControllerType)", true)]
        [InlineData("AccessValidator.IsInternal(string:type=SilverSession.Missing)", false)]
        [InlineData("CustomerRules.Upper(string:type=SilverSession.Missing)", null)]
        public void MissingSessionValue_StopsTheCallAndValidatorsAnswerFalse(string call, object expected)
        {
            Host host = NewHost();
            // The performer has no entity, only session properties, so only SilverSession
            // parameters can resolve.
            BasementCallPerformer performer = new BasementCallPerformer(null, host.SecurityProperties, null, "", "", "Example");

            // A missing session value stops the call without an error: the validator answers
            // false, an ordinary class gives null, and a session value that does exist lets
            // IsInternal return true.
            object value = performer.GetBasementCallValue(new BasementCallConstruction("Basement:" + Plugin + call));

            Assert.Equal(expected, value);
            Assert.Empty(performer.Errors);
        }

        // A performer serves several calls: a failing one keeps the configured name and does not block the next.
        [Fact]
        public void PerformCalls_AFailingCallKeepsTheNameAndDoesNotBlockTheNext()
        {
            Host host = NewHost();
            BasementCallPerformer performer = new BasementCallPerformer(null, host.SecurityProperties, null, "", "", "Example");
            BusinessControllerConfiguration failing = new BusinessControllerConfiguration { UiName = "Basement:" + Plugin + "Nobody.Upper(string:x)" };
            BusinessControllerConfiguration upper = new BusinessControllerConfiguration { UiName = "Basement:" + Plugin + "CustomerRules.Upper(string:x)" };

            // The failing call runs first, which shows that its failure does not keep the same
            // performer from completing the next call. A successful call replaces UiName with its
            // result, so "x" becomes "X".
            performer.PerformCalls(failing);
            performer.PerformCalls(upper);

            Assert.Equal("Basement:" + Plugin + "Nobody.Upper(string:x)", failing.UiName);
            Assert.Equal("X", upper.UiName);
        }

        [Theory]
        [InlineData("Basement:" + Plugin + "CustomerRules.Upper", "Error executing basement call")]
        [InlineData("Basement:" + Plugin + "Nobody.Upper(string:x)", "Can not instantiate basement class [Nobody]")]
        [InlineData("Basement:Missing.dll|CustomerRules.Upper(string:x)", "Error during Basement call [Upper]")]
        [InlineData("Basement:" + Plugin + "CustomerRules.Upper(BusinessEntityProperty:Customer.Nothing)", "Specified property [Customer.Nothing] not found")]
        [InlineData("Basement:" + Plugin + "CustomerRules.Fails()", "CustomerRules.Fails was asked")]
        public void FailingCall_GivesNoValueAndSaysWhy(string call, string error)
        {
            Host host = NewHost();
            BusinessEntity card = Card(host, "Beta", 20);

            // The rows cover a call with no argument list, an unknown class, a missing assembly,
            // an unknown entity property, and a method that fails with its own message. In each
            // case Value stays null and an error containing that text is recorded.
            ValueEvaluator evaluator = Evaluate(card, call);

            Assert.Null(evaluator.Value);
            Assert.Contains(evaluator.Errors, p => p.Message.Contains(error));
        }

        [Fact]
        public void HtmlGenerator_FillsTheTemplateFromTheEntityAndTheList()
        {
            Host host = NewHost();
            OleDbJobs.Add(host, "Country", "Code", "FR", "Name", "France");
            OleDbJobs.Add(host, "Country", "Code", "TT", "Name", "Trinidad & Tobago");
            BusinessEntity card = Card(host, "Beta", 20);
            List<IBusinessEntity> countries = new List<IBusinessEntity> { host.Fetch("Country", "DE"), host.Fetch("Country", "FR"), host.Fetch("Country", "TT") };
            // A GUID in the file name keeps runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N") + ".html");

            // The list keeps its order, so the rows are numbered 1 to 3 as DE, FR, TT. The "&" in
            // a country name must come out as "&amp;" in both the plain and the upper-cased
            // column.
            HtmlGenerator generator = OutputJobs.Html(host, card, countries, path);

            Assert.Empty(generator.Errors);
            string html = File.ReadAllText(path);
            Assert.Contains("<title>Customer card</title>", html);
            Assert.Contains("<div class=\"customer\" id=\"" + card.KeyProperty.ValueToString + "\">", html);
            Assert.Contains("<p class=\"name\">Beta</p>", html);
            Assert.Contains("<p class=\"country\">Germany</p>", html);
            Assert.Contains("<p class=\"greeting\">Dear Beta (Example)</p>", html);
            Assert.Contains("<tr><td>1</td><td>DE</td><td>Germany</td><td>GERMANY</td></tr>", html);
            Assert.Contains("<tr><td>2</td><td>FR</td><td>France</td><td>FRANCE</td></tr>", html);
            Assert.Contains("<tr><td>3</td><td>TT</td><td>Trinidad &amp; Tobago</td><td>TRINIDAD &amp; TOBAGO</td></tr>", html);
            Assert.Contains("<p class=\"printed-by\">1</p>", html);
        }

        [Fact]
        public void XmlExport_WritesOneElementPerListItem()
        {
            Host host = NewHost();
            List<IBusinessEntity> customers = new List<IBusinessEntity> { Card(host, "Beta", 20), Card(host, "Delta", 7) };
            string path = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N") + ".xml");

            // Each list item becomes one Customer element carrying a 1-based position attribute,
            // so the second card, Delta, gets position "2".
            XmlExport export = OutputJobs.Xml(host, customers, path);

            Assert.Empty(export.Errors);
            XmlDocument saved = new XmlDocument();
            saved.Load(path);
            // The XML declaration has to be the document's first child, and it must name utf-8.
            Assert.Equal("utf-8", ((XmlDeclaration)saved.FirstChild).Encoding);
            Assert.Equal("1", saved.DocumentElement.GetAttribute("user"));
            XmlNodeList elements = saved.SelectNodes("/Customers/Customer");
            Assert.Equal(2, elements.Count);
            Assert.Equal("2", ((XmlElement)elements[1]).GetAttribute("position"));
            Assert.Equal("Delta", elements[1]["Name"].InnerText);
            Assert.Equal("Germany", elements[1]["Country"].InnerText);
            Assert.Equal("7", elements[1]["Balance"].InnerText);
            Assert.Equal("Dear Delta (Example)", elements[1]["Greeting"].InnerText);
            // The Printed element holds today's date in XML round-trip form.
            Assert.Equal(XmlConvert.ToString(DateTime.Today, XmlDateTimeSerializationMode.RoundtripKind), elements[1]["Printed"].InnerText);
        }
    }
}
