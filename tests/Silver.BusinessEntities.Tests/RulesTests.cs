/*
 * Tests the rules around the CustomerScreen entity: retrieve triggers that send mail to a local
 * SMTP sink and then run a method, UI value formatting, constraint evaluation, error collection
 * across base entities and binders, reading ESE booleans, the rules XML, and binding the screen
 * together with its linked and extended search lists. Most tests seed data with
 * RulesJobs.AddCustomers, which returns the key of the record the screen loads (Beta, balance
 * 1250). Some tests change list or mapping configuration on the host. The signature test puts its
 * mapping back in a finally block, because that configuration may outlive the host. Culture is set
 * to invariant wherever numbers or dates are parsed or formatted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using Example;
using Silver.Configuration;
using Silver.Core;
using Silver.Models.SilverModels;
using Silver.Stubs.Services;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RetrieveTrigger_MailsTheSinkAndRunsItsMethod()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                // Once the sink has started, its Port is read and handed to the host through the
                // smtp-port setting.
                sink.Start(0);
                Host host = TestHost.Create(new Dictionary<string, string> { { "smtp-port", sink.Port.ToString() } });
                string key = RulesJobs.AddCustomers(host);

                // The fetch fires the retrieve trigger: exactly one mail, then the Activate
                // method. The notifications are asserted in that order.
                BusinessEntity card = host.Fetch("CustomerScreen", key);

                SmtpSinkMessage message = Assert.Single(sink.Messages);
                Assert.Equal("example@localhost", message.From);
                Assert.Equal(new[] { "sales@example.org" }, message.To);
                Assert.Equal("Notification | Example | Customer card | Beta | Opened", message.Subject);
                Assert.Equal(new[] { "Notification sent", "Method Activate succeeded" }, Messages(card.TriggerNotifications));
                Assert.Equal(true, card.Property("Active").Value);
            }
        }

        // A mail that cannot be delivered is reported to a recipient who asks for errors, and the
        // trigger's method still runs.
        [Fact]
        public void RetrieveTrigger_ReportsAFailedMailAndStillRunsItsMethod()
        {
            // The sink is started and disposed before the host exists, so the port was valid but
            // nothing is listening on it any more, and sending must fail.
            int closedPort;
            using (SmtpSink sink = new SmtpSink())
            {
                sink.Start(0);
                closedPort = sink.Port;
            }
            Host host = TestHost.Create(new Dictionary<string, string> { { "smtp-port", closedPort.ToString() } });
            string key = RulesJobs.AddCustomers(host);

            BusinessEntity card = host.Fetch("CustomerScreen", key);

            // Exactly one trigger error is recorded for the failed mail, and Active still becomes
            // true because the method runs anyway.
            Assert.StartsWith("Notification failed: ", Assert.Single(card.TriggerErrors).Message);
            Assert.Equal(true, card.Property("Active").Value);
        }

        [Fact]
        public void Fetch_IgnoringTriggersSendsNothingAndRunsNothing()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                sink.Start(0);
                Host host = TestHost.Create(new Dictionary<string, string> { { "smtp-port", sink.Port.ToString() } });
                string key = RulesJobs.AddCustomers(host);
                BusinessEntity card = host.NewEntity("CustomerScreen");

                // The last Fetch argument set to true skips the triggers. The stored Active value
                // of false is then left as it is.
                card.Fetch(key, host.BusinessObjects, null, false, true);

                Assert.Empty(sink.Messages);
                Assert.Empty(card.TriggerNotifications);
                Assert.Equal(false, card.Property("Active").Value);
            }
        }

        [Fact]
        public void PrepareUIValues_KeepsWhatTheFormatterWrites()
        {
            // With the invariant culture, Balance 1250 formats as "1,250" and the date pattern
            // below gives a fixed text.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Host host = TestHost.Create();
            string key = RulesJobs.AddCustomers(host);
            BusinessEntity card = host.Fetch("CustomerScreen", key);

            // The asserts cover flags taken from configuration and the UIValue the formatter
            // builds for each property. Name becomes a link to the page carrying the key,
            // CountryCode shows the country's name, and Email becomes a mailto link.
            card.PrepareUIValues(new SilverDataFormatter { SilverSolutionDateTimeFormat = "dd-MM-yyyy HH:mm" });

            Assert.True(card.Property("ID").HideFromUI);
            Assert.False(card.Property("ID").SearchField);
            Assert.True(card.Property("Name").Required);
            Assert.True(card.Property("Active").RecalculationTriggerField);
            Assert.Equal("<a href='CustomerPage.aspx?ID=" + key + "'>Beta</a>", card.Property("Name").UIValue);
            Assert.Equal("Germany", card.Property("CountryCode").UIValue);
            Assert.Equal("<a href='mailto:beta@example.org' target='_blank'>beta@example.org</a>", card.Property("Email").UIValue);
            Assert.Equal("1,250", card.Property("Balance").UIValue);
            Assert.Equal("True", card.Property("Active").UIValue);
            Assert.Equal("02-01-2026 03:04", card.Property("CreatedOn").UIValue);
        }

        // Stored text is written as text inside the markup the formatter builds.
        [Fact]
        public void PrepareUIValue_WritesStoredTextAsTextAndLinksItsAddresses()
        {
            Host host = TestHost.Create();
            BusinessEntity card = host.Fetch("CustomerScreen", RulesJobs.AddCustomers(host));
            BusinessEntityProperty email = card.Property("Email");
            BusinessEntityProperty country = card.Property("CountryCode");
            SilverDataFormatter formatter = new SilverDataFormatter();

            // Text that is not a plain address is HTML-encoded rather than linked.
            email.Value = "Beta <sales@example.org>";
            formatter.PrepareUIValue(email);
            Assert.Equal("Beta &lt;sales@example.org&gt;", email.UIValue);
            // A URL becomes a link, with its apostrophe encoded as &#39; in both the href and the
            // text.
            email.Value = "https://example.org/Beta's";
            formatter.PrepareUIValue(email);
            Assert.Equal("<a href='https://example.org/Beta&#39;s' target='_blank'>https://example.org/Beta&#39;s</a>", email.UIValue);
            // A multi-line text of 803 characters is shortened inside a clickable span, and its
            // "&" is encoded.
            email.Mapping.Input.TextBoxMultiLine = true;
            email.Value = "R&D" + new string('.', 800);
            formatter.PrepareUIValue(email);
            Assert.StartsWith("<span style=\"cursor: pointer;\" onclick=\"showCompleteText(this)\" >R&amp;D...", email.UIValue);
            // Setting HyperlinkType to Email makes a plain address a mailto link.
            email.Mapping.Base.LabelControl.HyperlinkType = "Email";
            email.Value = "beta@example.org";
            formatter.PrepareUIValue(email);
            Assert.Equal("<a href='mailto:beta@example.org' target='_blank'>beta@example.org</a>", email.UIValue);
            // A number format on the lookup property does not change the country name it displays.
            country.Mapping.Base.ValueFormat = "#,##0";
            formatter.PrepareUIValue(country);
            Assert.Equal("Germany", country.UIValue);
        }

        // Each operator family once; the operands come from the entity, the session or the configuration.
        [Theory]
        [InlineData(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Name", "EQ", SilverParameterType.LITARAL, "Beta", "string", true)]
        [InlineData(SilverParameterType.SECURITY_PROPERTY, "AccessControllerType", "NE", SilverParameterType.LITARAL, "I", "string", false)]
        [InlineData(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Balance", "GE", SilverParameterType.LITARAL, "1000", "int", true)]
        [InlineData(SilverParameterType.LITARAL, "1000", "LT", SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Balance", "int", true)]
        [InlineData(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Email", "Contains", SilverParameterType.LITARAL, "@example", "string", true)]
        [InlineData(SilverParameterType.LITARAL, "I", "StartsWith", SilverParameterType.SECURITY_PROPERTY, "AccessControllerType", "string", true)]
        [InlineData(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Email", "EndsWith", SilverParameterType.LITARAL, ".com", "string", false)]
        public void Evaluate_ComparesTheConfiguredOperands(SilverParameterType nameType, string name, string op, SilverParameterType valueType, string value, string dataType, bool expected)
        {
            Host host = TestHost.Create();
            BusinessEntity card = host.Fetch("CustomerScreen", RulesJobs.AddCustomers(host));
            // Each row builds one constraint from a name operand, an operator, a value operand and
            // a data type. Worked through: Balance 1250 GE 1000 is true, 1000 LT 1250 is true, and
            // the session's AccessControllerType NE "I" is false.
            ConstraintEvaluator evaluator = new ConstraintEvaluator(new List<ConstraintBase> { RulesJobs.Constraint(nameType, name, op, valueType, value, dataType) });

            Assert.Equal(expected, evaluator.Evaluate(card));
        }

        [Fact]
        public void Evaluate_FailsOnAnUnknownPropertyWithAnError()
        {
            Host host = TestHost.Create();
            BusinessEntity card = host.Fetch("CustomerScreen", RulesJobs.AddCustomers(host));
            ConstraintEvaluator evaluator = new ConstraintEvaluator(new List<ConstraintBase>
            {
                RulesJobs.Constraint(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Nickname", "EQ", SilverParameterType.LITARAL, "Bee", "string")
            });

            // An unknown property makes Evaluate return false and records exactly one error,
            // prefixed with the solution name.
            Assert.False(evaluator.Evaluate(card));
            Assert.Equal("Example: Configured property [Nickname] not found", Assert.Single(evaluator.Errors).Message);

            // The same evaluator passes once the session value is there.
            ConstraintEvaluator tier = new ConstraintEvaluator(new List<ConstraintBase>
            {
                RulesJobs.Constraint(SilverParameterType.SECURITY_PROPERTY, "Tier", "EQ", SilverParameterType.LITARAL, "1250", "int")
            });
            // While the session has no Tier the constraint fails. Once Tier is the int 1250 it
            // passes with no errors.
            Assert.False(tier.Evaluate(card));
            host.SetSessionProperty("Tier", 1250);
            Assert.True(tier.Evaluate(card));
            Assert.Empty(tier.Errors);
        }

        [Theory]
        [InlineData("05", "5", "int", "EQ", true)]
        [InlineData("2.5", "2.25", "float", "GT", true)]
        [InlineData("1", "true", "boolean", "EQ", true)]
        [InlineData("2026-01-02 08:00", "2026-01-02 18:00", "datetime", "LT", true)]
        [InlineData("2026-01-02 08:00", "2026-01-02 18:00", "date", "EQ", true)]
        [InlineData("Beta", "beta", "string", "StartsWith", false)]
        public void EvaluateCondition_ConvertsBothOperandsToTheDataType(string value1, string value2, string dataType, string op, bool expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Both strings are converted to the data type before they are compared. "05" equals
            // "5" as int, 2.5 is greater than 2.25 as float, "1" equals "true" as boolean, and two
            // times on one day differ as datetime but are equal as date. StartsWith is
            // case-sensitive.
            Assert.Equal(expected, new ConstraintEvaluator().EvaluateCondition(value1, value2, dataType, op));
        }

        [Theory]
        [InlineData("a", "b", "string", "GT")]
        [InlineData("1", "2", "int", "Contains")]
        [InlineData("one", "1", "int", "EQ")]
        [InlineData("a", "a", "string", "LIKE")]
        public void EvaluateCondition_RejectsWhatItCannotCompare(string value1, string value2, string dataType, string op)
        {
            // Each row must throw InvalidOperationException: ordering strings, Contains on ints,
            // text that does not parse as an int, and an unknown operator.
            Assert.Throws<InvalidOperationException>(() => new ConstraintEvaluator().EvaluateCondition(value1, value2, dataType, op));
        }

        [Fact]
        public void GetErrorList_CollectsTheEntityThenEachBaseEntityAndItsBinder()
        {
            Host host = TestHost.Create();
            // A random key is not found, so the entity gets a "Record not found" error.
            BusinessEntity missing = host.Fetch("CustomerScreen", Guid.NewGuid().ToString());
            BaseEntity baseEntity = (BaseEntity)missing.BaseEntities[0];
            // The null fetch and the unsupported domain each add one error: the first to the base
            // entity, the second to its binder.
            baseEntity.Fetch((IBusinessEntity)null);
            baseEntity.DataBinder.BaseEntityPropertiesToDictionary(baseEntity.Properties, "Paper");

            // GetErrorList lists the entity's own errors first, then each base entity's errors,
            // then its binder's errors.
            List<string> errors = Messages(new NotificationCollector().GetErrorList(missing));

            Assert.Equal(Messages(missing.Errors), errors.GetRange(0, missing.Errors.Count));
            Assert.StartsWith("BusinessObject [Record not found [CustomerScreen pk:", errors[0]);
            Assert.Equal(new[] { "BusinessEntity null-reference on Fetch", "DataBinder.BaseEntityPropertiesToDictionary: Domain [Paper] not supported" },
                errors.GetRange(missing.Errors.Count, 2));
        }

        // An ESE row's boolean with no configured true text: "1" reads true, other text false.
        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void DataRowToBaseEntity_ReadsAnEseBooleanWithoutATrueValue(string column, bool expected)
        {
            Host host = TestHost.Create();
            BaseEntity baseEntity = (BaseEntity)host.NewEntity("CustomerScreen").BaseEntities[0];
            BaseEntityProperty active = baseEntity.Properties.Find(p => p.Name == "Active");
            // The property is mapped to an ESE column of the same name, and no true text is
            // configured for it.
            active.Mapping.Domains.ESE.DataColumnName = "Active";
            DataTable table = new DataTable();
            table.Columns.Add("Active");
            table.Rows.Add(column);

            baseEntity.DataBinder.DataRowToBaseEntity(table.Rows[0], new List<BaseEntityProperty> { active }, new BaseEntityProperties(), "ESE");

            Assert.Empty(baseEntity.DataBinder.Errors);
            Assert.Equal(expected, active.Value);
        }

        [Fact]
        public void GetRulesXML_HasEveryPropertyWithItsValue()
        {
            Host host = TestHost.Create();
            BusinessEntity card = host.Fetch("CustomerScreen", RulesJobs.AddCustomers(host));

            // The rules XML has one Property element for each entity property, carrying its name,
            // its full name in the form Entity.Property, its data type and its value.
            XmlDocument rules = card.GetRulesXML();

            Assert.Equal(card.Properties.Count, rules.SelectNodes("/Properties/Property").Count);
            XmlElement balance = (XmlElement)rules.SelectSingleNode("/Properties/Property[@name='Balance']");
            Assert.Equal("CustomerScreen.Balance", balance.GetAttribute("fullName"));
            Assert.Equal("int", balance.GetAttribute("dataType"));
            Assert.Equal("1250", balance.GetAttribute("value"));
        }

        // The linked list's ESE query extensions have no Where section.
        [Fact]
        public void Bind_MainFillsItsLinkedListAndExtendedListSearchFindsItsRecord()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL");
            string key = RulesJobs.AddCustomers(host);
            host.Lists.Find(p => p.Name == "CountryCustomers").Domains.ESE.QueryExtensions.Where = null;
            Errors errors = new Errors();

            // screen[0] is the main entity, with one linked list. screen[1] is the extended
            // search: it finds Beta's record and its linked lists are dropped.
            SilverBusinessEntities screen = RulesJobs.Bind(host, key, errors);

            Assert.Empty(errors);
            Assert.Equal("Beta", screen[0].Data.Property("Name").Value);
            Assert.Equal(new[] { "Beta", "Gamma" }, Names(Assert.Single(screen[0].LinkedLists)));
            Assert.Equal("Beta", screen[1].Data.Property("Name").Value);
            Assert.NotNull(screen[1].Data.KeyProperty.Value);
            Assert.Empty(screen[1].LinkedLists);
        }

        // A signature from a session value of the column's type (the int 1250 for Balance) matches the stored value.
        [Fact]
        public void Bind_MainSignatureFromATypedSessionValueIsNoCollision()
        {
            Host host = TestHost.Create();
            string key = RulesJobs.AddCustomers(host);
            host.SetSessionProperty("Tier", 1250);
            BusinessEntityPropertyMapping balance = host.Entity("CustomerScreen").PropertyMappings.Find(p => p.PropertyName == "Balance");
            // The signature is taken from the int session value 1250, which is the stored balance,
            // so Bind reports no errors.
            balance.Source = new BusinessEntityPropertyMappingSource { Identifier = "SilverSession.Tier", IsSignature = true };
            Errors errors = new Errors();
            try
            {
                RulesJobs.Bind(host, key, errors);
            }
            finally
            {
                // The fetch strategy cache outlives the host and may hold this configuration.
                balance.Source = null;
            }

            Assert.Empty(errors);
        }

        // The search list's name condition replaced by an ESERepository one on the e-mail from a session value.
        [Fact]
        public void Bind_ExtendedListSearchTakesASessionValue()
        {
            Host host = TestHost.Create();
            string key = RulesJobs.AddCustomers(host);
            host.SetSessionProperty("PeerEmail", "gamma@example.org");
            SilverBusinessEntityListConfiguration search = host.Lists.Find(p => p.Name == "CustomerSearch");
            // The second Where append of the OleDB search is removed, and an ESERepository
            // condition on Email, read from the session, is added. The search then resolves to
            // Gamma.
            search.Domains.OleDB.QueryExtensions.Where.Appends.RemoveAt(1);
            search.Domains.ESERepository = new SilverBusinessEntityListConfigurationDomainsESERepository { QueryExtensions = new Silver.Configuration.ESERepository.BusinessEntityListQueryExtensions() };
            search.Domains.ESERepository.QueryExtensions.Where.Appends.Add(
                new Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend { PropertyName = "Email", PropertyValue = "SilverSession.PeerEmail", Operator = "EQ" });
            Errors errors = new Errors();

            SilverBusinessEntities screen = RulesJobs.Bind(host, key, errors);

            Assert.Empty(errors);
            Assert.Equal("Gamma", screen[1].Data.Property("Name").Value);
        }

        // No single hit leaves the screen's record as it was; the search list is still dropped.
        [Fact]
        public void Bind_ExtendedListSearchWithoutAHitKeepsTheRecord()
        {
            Host host = TestHost.Create();
            RulesJobs.AddCustomers(host);
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            // The screen shows Delta, whose country has only that customer. The search finds no
            // single hit, so screen[1] has no key and no linked lists.
            string key = OleDbJobs.Add(host, "Customer", "Name", "Delta", "CountryCode", "NL").KeyProperty.ValueToString;
            Errors errors = new Errors();

            SilverBusinessEntities screen = RulesJobs.Bind(host, key, errors);

            Assert.Empty(errors);
            Assert.Equal(new[] { "Delta" }, Names(screen[0].LinkedLists[0]));
            Assert.Null(screen[1].Data.KeyProperty.Value);
            Assert.Empty(screen[1].LinkedLists);
        }

        /// <summary>
        /// Flattens errors into their messages in order, so tests can compare whole sequences.
        /// </summary>
        private static List<string> Messages(Errors errors)
        {
            List<string> messages = new List<string>();
            foreach (Error error in errors)
            {
                messages.Add(error.Message);
            }
            return messages;
        }

        /// <summary>
        /// Collects each list entry's Name as a string, in list order.
        /// </summary>
        private static List<string> Names(SilverBusinessEntityList list)
        {
            List<string> names = new List<string>();
            foreach (SilverBusinessEntity sbe in list)
            {
                names.Add(sbe.Data.Property("Name").ValueToString);
            }
            return names;
        }
    }
}
