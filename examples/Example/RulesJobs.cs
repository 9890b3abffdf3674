/*
 * Points the solution's SMTP port at a local SmtpSink so mail sent by the Retrieve trigger is
 * captured, then adds a country and two customers. It fetches Beta through CustomerScreen and
 * reports the trigger's mail and notifications, runtime flags, formatted UI values, a constraint
 * check, the rules XML and the errors for an absent key. Finally it data-binds the Card and Peer
 * screen entities. Instantiate builds them from the screens table, where index 0 is the behaviour
 * and later entries are linked list names. Bind passes Instantiate to the library as the factory
 * for any further screen entities.
 */
using System;
using System.Collections.Generic;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.Models.SilverModels;
using Silver.Stubs.Services;

namespace Example
{
    /// <summary>
    /// The jobs around one screen: the Retrieve trigger that mails and runs a method, runtime flags and
    /// display formatting, constraints, the rules XML, the collected errors and the data-binding of
    /// the screen's entities with their linked lists.
    /// </summary>
    public static class RulesJobs
    {
        /// <summary>
        /// The screen entities of the example: their behaviour and the lists linked to them.
        /// </summary>
        private static readonly Dictionary<string, string[]> screens = new Dictionary<string, string[]>
        {
            { "Card", new[] { "Main", "CountryCustomers" } },
            { "Peer", new[] { "ExtendedListSearch", "CustomerSearch" } }
        };

        public static void Run(Host host)
        {
            // Everything runs inside the using, so the sink is still receiving while the trigger
            // fires and is disposed only after binding.
            using (SmtpSink sink = new SmtpSink())
            {
                sink.Start(0);
                // Set before any fetch, so mail from the Retrieve trigger goes to the port the
                // sink reports.
                host.Solution.SmtpServerPort = sink.Port;
                string key = AddCustomers(host);

                BusinessEntity card = host.Fetch("CustomerScreen", key);
                Program.Print("trigger", "mail to " + string.Join(", ", sink.Messages[0].To) + " \"" + sink.Messages[0].Subject + "\"; "
                    + Texts(card.TriggerNotifications) + "; Active " + card.Property("Active").ValueToString);
                Program.Print("runtime", "ID hidden " + card.Property("ID").HideFromUI + ", search field " + card.Property("ID").SearchField
                    + "; Name required " + card.Property("Name").Required + ", link " + card.Property("Name").NavigateUrl
                    + "; Active recalculates " + card.Property("Active").RecalculationTriggerField);
                // The formatter's date pattern applies to date values such as CreatedOn; the other
                // UIValues show the formatting the configuration gives each property.
                card.PrepareUIValues(new SilverDataFormatter { SilverSolutionDateTimeFormat = "dd-MM-yyyy HH:mm" });
                List<string> values = new List<string>();
                foreach (string name in new[] { "Name", "CountryCode", "Email", "Balance", "Active", "CreatedOn" })
                {
                    values.Add(name + " " + card.Property(name).UIValue);
                }
                Program.Print("format", string.Join(" | ", values));

                // For Beta, each condition holds: 1250 ≥ 1000, its e-mail has that ending, and
                // NewHost sets AccessControllerType to "I". The constraints are built with the
                // name and value parameter types shown, through Constraint below.
                Program.Print("constraint", "Balance GE 1000, Email EndsWith @example.org, session AccessControllerType EQ I: "
                    + new ConstraintEvaluator(new List<ConstraintBase>
                    {
                        Constraint(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Balance", "GE", SilverParameterType.LITARAL, "1000", "int"),
                        Constraint(SilverParameterType.BUSINESS_ENTITY_PROPERTY, "Email", "EndsWith", SilverParameterType.LITARAL, "@example.org", "string"),
                        Constraint(SilverParameterType.SECURITY_PROPERTY, "AccessControllerType", "EQ", SilverParameterType.LITARAL, "I", "string")
                    }).Evaluate(card));
                // Only the first child of the rules document is printed, to keep the line short.
                Program.Print("rules xml", card.GetRulesXML().DocumentElement.FirstChild.OuterXml);

                // A freshly generated Guid, so no row is expected and the collector reports what
                // the fetch gathered.
                BusinessEntity missing = host.Fetch("CustomerScreen", Guid.NewGuid().ToString());
                Program.Print("errors", Texts(new NotificationCollector().GetErrorList(missing)));

                // One Errors collection is shared by both Bind calls and printed once afterwards.
                Errors errors = new Errors();
                SilverBusinessEntities screen = Bind(host, key, errors);
                Program.PrintErrors("bind", errors);
                foreach (SilverBusinessEntity sbe in screen)
                {
                    string lists = "";
                    // Each linked list is printed by its UI name followed by the Name of every row
                    // it holds.
                    foreach (SilverBusinessEntityList list in sbe.LinkedLists)
                    {
                        lists += "; " + list.Configuration.UiName + ": " + Names(list);
                    }
                    Program.Print("bind", sbe.Name + " (" + sbe.ConfiguredBehavior + "): " + sbe.Data.Property("Name").ValueToString + lists);
                }
            }
        }

        /// <summary>
        /// Germany with two customers, Beta (inactive, the one returned) and Gamma.
        /// </summary>
        public static string AddCustomers(Host host)
        {
            // Germany is added first so both customers' CountryCode "DE" has a country row. Gamma
            // is added before Beta, and only Beta's key is returned.
            OleDbJobs.Add(host, "Country", "Code", "DE", "Name", "Germany");
            OleDbJobs.Add(host, "Customer", "Name", "Gamma", "CountryCode", "DE", "Email", "gamma@example.org", "Balance", 5, "Active", true);
            return OleDbJobs.Add(host, "Customer", "Name", "Beta", "CountryCode", "DE", "Email", "beta@example.org", "Balance", 1250, "Active", false,
                "CreatedOn", new DateTime(2026, 1, 2, 3, 4, 5)).KeyProperty.ValueToString;
        }

        /// <summary>
        /// A constraint as configured: the value of the name parameter compared with the value parameter.
        /// </summary>
        public static ConstraintBase Constraint(SilverParameterType nameType, string name, string op, SilverParameterType valueType, string value, string dataType)
        {
            // The name is used twice, as PropertyName and as the value of the name parameter,
            // which is resolved according to its type (entity property or session property).
            return new ConstraintBase
            {
                ClassName = "Example",
                PropertyName = name,
                PropertyNameParameter = new ConstraintBasePropertyNameParameter { ParameterType = nameType, Value = name },
                Operator = op,
                PropertyValueParameter = new SilverParameter { ParameterType = valueType, Value = value },
                DataType = dataType
            };
        }

        /// <summary>
        /// Binds the screen's entities in order, each as the selected one: the card by its key, then
        /// the peer found by its search list.
        /// </summary>
        public static SilverBusinessEntities Bind(Host host, string key, Errors errors)
        {
            SilverBusinessEntities screen = new SilverBusinessEntities();
            foreach (string name in new[] { "Card", "Peer" })
            {
                // Both screen entities share the CustomerScreen base entity and differ only by
                // name, which selects their row in the screens table.
                screen.Add(Instantiate(host, new SilverBusinessEntityConfiguration { Name = name, Base = host.Entity("CustomerScreen") }));
            }
            // Passed by ref to every Bind call, so a collision found while binding one entity is
            // still seen by the next.
            bool signatureCollision = false;
            foreach (SilverBusinessEntity sbe in screen)
            {
                // screen[0], the Card, is passed as the selected entity for each call. key binds
                // the card, and the Peer is found through its search list. Instantiate is handed
                // over as the factory for further configurations, and the SQL callback discards
                // what it receives.
                sbe.GetDataBindStrategy().Bind(sbe, screen[0], screen, host.BusinessObjects, key, sbe.Name, host.SecurityProperties, errors,
                    ConfigurationStore.Session, 10, ref signatureCollision, configuration => Instantiate(host, configuration), (sql, label) => { });
            }
            return screen;
        }

        /// <summary>
        /// The caller's part of data-binding: a screen entity with its data, business objects and linked lists.
        /// </summary>
        public static SilverBusinessEntity Instantiate(Host host, SilverBusinessEntityConfiguration configuration)
        {
            SilverBusinessEntity sbe = new SilverBusinessEntity(configuration);
            // Each screen entity gets its own instance of the base entity, and all of them share
            // the host's business objects.
            sbe.Data = host.InstantiateBusinessEntity(configuration.Base, false);
            sbe.BusinessObjects = host.BusinessObjects;
            sbe.LinkedLists = new SilverBusinessEntityLists();
            string[] screen;
            // A name missing from screens keeps no behaviour and no linked lists. For "Peer", the
            // behaviour becomes "ExtendedListSearch" and the loop from index 1 adds one list,
            // "CustomerSearch".
            if (screens.TryGetValue(configuration.Name, out screen))
            {
                sbe.ConfiguredBehavior = screen[0];
                for (int i = 1; i < screen.Length; i++)
                {
                    sbe.LinkedLists.Add(host.NewList(screen[i]));
                }
            }
            return sbe;
        }

        /// <summary>
        /// Joins the Name of every row in the list, in list order.
        /// </summary>
        private static string Names(SilverBusinessEntityList list)
        {
            List<string> names = new List<string>();
            foreach (SilverBusinessEntity sbe in list)
            {
                names.Add(sbe.Data.Property("Name").ValueToString);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// Joins every error message with "; ", giving an empty string when there are none.
        /// </summary>
        private static string Texts(Errors errors)
        {
            List<string> texts = new List<string>();
            foreach (Error error in errors)
            {
                texts.Add(error.Message);
            }
            return string.Join("; ", texts);
        }
    }
}
