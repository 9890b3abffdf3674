using System.Collections.Generic;
using System.Data;
using Silver.BusinessEntities;

namespace Example
{
    /// <summary>
    /// The engine jobs: the Countries lookup of Customer.CountryCode, the configured method Deactivate
    /// with its button state, and the permissions (configuration, user type, row filter).
    /// </summary>
    public static class EngineJobs
    {
        public static void Run(Host host)
        {
            OleDbJobs.Add(host, "Country", "Code", "DE", "Name", "Germany");
            string beta = OleDbJobs.Add(host, "Customer", "Name", "Beta", "CountryCode", "DE", "Balance", 10, "Active", true).KeyProperty.ValueToString;
            string gamma = OleDbJobs.Add(host, "Customer", "Name", "Gamma", "CountryCode", "DE", "Balance", 80, "Active", true).KeyProperty.ValueToString;

            // The lookup behind Customer.CountryCode, as a list, filtered, as one value and counted.
            BaseEntityPropertyLookUp countries = CountryLookUp(host, "DE");
            SilverLookUpDataObject lookUps = LookUps(host);
            Program.Print("lookup", "list: " + Rows(lookUps.RetrieveDataSet(countries.Configuration, false)));
            SilverLookUpFilters filters = new SilverLookUpFilters { new SilverLookUpFilter("Name", "Ger", "STARTSWITH") };
            Program.Print("lookup", "Name STARTSWITH Ger: " + Rows(lookUps.RetrieveDataSet(countries.Configuration, filters)));
            Program.Print("lookup", "DE is " + lookUps.SingleValueLookUpRetrieve(countries) + ", " + lookUps.LookUpRowCount(countries) + " countries");
            Program.PrintErrors("lookup", lookUps.Errors);

            // What configuration blocks and allows, and the user type.
            BusinessEntity customer = host.Fetch("Customer", gamma);
            Program.Print("security", "Customer delete " + customer.DeletePermission() + ", retrieve " + customer.RetrievePermission());
            host.SetSessionProperty("AccessControllerType", "E");
            Program.Print("security", "Customer retrieve by an external user " + customer.RetrievePermission());
            host.SetSessionProperty("AccessControllerType", "I");
            Program.Print("security", "KeyAccount Gamma (balance 80): " + Outcome(host.Fetch("KeyAccount", gamma)));
            Program.Print("security", "KeyAccount Beta (balance 10): " + Outcome(host.Fetch("KeyAccount", beta)));

            // The method writes its values; the pre-validation disables its button once Active is false.
            customer = host.Fetch("Customer", gamma);
            BusinessEntityRuntimeMethod deactivate = customer.Methods.Find(p => p.Name == "Deactivate");
            bool disabledBefore = deactivate.GuiButtonStateDisabled;
            bool executed = customer.ExecuteMethod("Deactivate");
            customer.PreValidateMethods();
            Program.PrintErrors("method", customer.Errors);
            Program.Print("method", "Deactivate " + executed + ": Active " + customer.Property("Active").ValueToString + ", Balance " + customer.Property("Balance").ValueToString);
            Program.Print("method", "Deactivate button disabled " + disabledBefore + " -> " + deactivate.GuiButtonStateDisabled
                + (deactivate.Errors.Count > 0 ? " (" + deactivate.Errors[0].Message + ")" : ""));
        }

        /// <summary>
        /// The Countries lookup of a new Customer's CountryCode, holding the given code.
        /// </summary>
        public static BaseEntityPropertyLookUp CountryLookUp(Host host, string code)
        {
            BaseEntityPropertyLookUp lookUp = host.NewEntity("Customer").Property("CountryCode").Base.InputLookUp;
            lookUp.FieldValue = code;
            return lookUp;
        }

        public static SilverLookUpDataObject LookUps(Host host)
        {
            return new SilverLookUpDataObject(host.SecurityProperties, null, host, host);
        }

        /// <summary>
        /// "key display, ..." of a lookup data set.
        /// </summary>
        public static string Rows(DataSet dataSet)
        {
            List<string> rows = new List<string>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    rows.Add(row[0] + (dataSet.Tables[0].Columns.Count > 1 ? " " + row[1] : ""));
                }
            }
            return string.Join(", ", rows);
        }

        private static string Outcome(BusinessEntity entity)
        {
            return entity.AccessDenied ? "denied, " + entity.Errors[entity.Errors.Count - 1].Message : "read " + entity.Property("Name").ValueToString;
        }
    }
}
