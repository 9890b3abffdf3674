using System;
using System.Collections.Generic;
using System.IO;
using Silver.BusinessEntities;
using Silver.Core;

namespace Example
{
    /// <summary>
    /// Runs the library's jobs the way its caller does and prints what comes back.
    /// Usage: dotnet run --project examples/Example -- [--database FILE] [--odata URL] [--entityserver URL] [--smtp-port N]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                { "database", Path.Combine(Path.GetTempPath(), "silver-example.db") },
                { "smtp-port", "2525" }
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }

            string database = settings["database"];
            File.WriteAllBytes(database, new byte[0]);
            Host host = new Host(Path.Combine(AppContext.BaseDirectory, "Configuration"), settings);
            host.SetSessionProperty("UserHID", "1");
            host.SetSessionProperty("SilverUserID", Guid.NewGuid().ToString());
            host.SetSessionProperty("AccessControllerType", "I");

            OleDbJobs.CreateTables(host);
            OleDbJobs.Run(host);
            EngineJobs.Run(host);
            ListJobs.Run(host);
            if (settings.ContainsKey("entityserver")) EntityServerJobs.Run(host);
            if (settings.ContainsKey("odata")) ODataJobs.Run(host);
            if (settings.ContainsKey("exactonline")) ExactOnlineJobs.Run(host, settings["exactonline"]);
            OutputJobs.Run(host);
            RulesJobs.Run(host);
            return 0;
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
