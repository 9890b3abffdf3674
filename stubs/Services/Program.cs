// Stand-in services for the library's outside HTTP services and mail, on 127.0.0.1:
// the OData service, the Entity Server (ESERepository / ESCRepository messages) and an SMTP sink.
// Usage: dotnet run --project stubs/Services -- [--odata-data FILE] [--odata-port N]
//        [--entityserver-data FILE] [--entityserver-port N] [--smtp-port N]
// A service starts when its data file is given (the SMTP sink when its port is given); all run until Enter.
using System;
using System.Collections.Generic;

namespace Silver.Stubs.Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            List<IDisposable> running = new List<IDisposable>();
            if (options.ContainsKey("odata-data"))
            {
                ODataService odata = new ODataService(options["odata-data"]);
                odata.Start(Port(options, "odata-port"));
                Console.WriteLine("OData service on " + odata.BaseAddress);
                running.Add(odata);
            }
            if (options.ContainsKey("entityserver-data"))
            {
                EntityServer entityServer = new EntityServer(options["entityserver-data"]);
                entityServer.Start(Port(options, "entityserver-port"));
                Console.WriteLine("Entity Server on " + entityServer.BaseAddress);
                running.Add(entityServer);
            }
            if (options.ContainsKey("smtp-port"))
            {
                SmtpSink smtp = new SmtpSink();
                smtp.Start(Port(options, "smtp-port"));
                Console.WriteLine("SMTP sink on 127.0.0.1:" + smtp.Port);
                running.Add(smtp);
            }

            Console.WriteLine("Press Enter to stop.");
            if (Console.ReadLine() == null)
            {
                // No console input (started in the background): run until the process is ended.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            running.ForEach(service => service.Dispose());
        }

        private static int Port(Dictionary<string, string> options, string name)
        {
            return options.ContainsKey(name) ? int.Parse(options[name]) : 0;
        }
    }
}
