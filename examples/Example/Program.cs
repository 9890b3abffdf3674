using System;
using System.Collections.Generic;
using System.IO;
using Silver.BusinessEntities;
using Silver.Core;

namespace Example
{
    /// <summary>
    /// Runs the library's jobs the way its caller does and prints what comes back.
    /// Usage: dotnet run --project examples/Example -- [--data FOLDER] [--odata URL] [--entityserver URL] [--exactonline URL]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                { "data", Path.Combine(Path.GetTempPath(), "silver-example") },
                { "smtp-port", "2525" }
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            Directory.CreateDirectory(settings["data"]);

            Run(settings, "oledb", OleDbJobs.Run);
            Run(settings, "engine", EngineJobs.Run);
            Run(settings, "lists", ListJobs.Run);
            Run(settings, "output", OutputJobs.Run);
            Run(settings, "rules", RulesJobs.Run);
            if (settings.ContainsKey("entityserver")) Run(settings, "entityserver", EntityServerJobs.Run);
            if (settings.ContainsKey("odata")) Run(settings, "odata", ODataJobs.Run);
            if (settings.ContainsKey("exactonline")) Run(settings, "exactonline", host => ExactOnlineJobs.Run(host, settings["exactonline"]));
            return 0;
        }

        /// <summary>
        /// Runs one group of jobs on a host of its own, over a new database named after the group.
        /// </summary>
        private static void Run(Dictionary<string, string> settings, string group, Action<Host> jobs)
        {
            Dictionary<string, string> groupSettings = new Dictionary<string, string>(settings);
            groupSettings["database"] = Path.Combine(settings["data"], group + ".db");
            jobs(NewHost(groupSettings));
        }

        /// <summary>
        /// A host for a signed-in internal user over a new database (the "database" setting) with the example's tables.
        /// </summary>
        public static Host NewHost(Dictionary<string, string> settings)
        {
            File.WriteAllBytes(settings["database"], new byte[0]);
            Host host = new Host(Path.Combine(AppContext.BaseDirectory, "Configuration"), settings);
            host.SetSessionProperty("UserHID", "1");
            host.SetSessionProperty("SilverUserID", Guid.NewGuid().ToString());
            host.SetSessionProperty("AccessControllerType", "I");
            OleDbJobs.CreateTables(host);
            return host;
        }

        public static void Print(string job, string text)
        {
            Console.WriteLine(job.PadRight(12) + text);
        }

        public static void PrintErrors(string job, Errors errors)
        {
            foreach (Error error in errors)
            {
                Print(job, "error: " + error.Message);
            }
        }
    }
}
