using System;
using System.Collections.Generic;
using System.IO;
using Example;
using Xunit;

// The library keeps process-wide state (the application configuration, the fetch strategy and domain
// caches), as its host does; tests that each build a host run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Silver.BusinessEntities.Tests
{
    /// <summary>
    /// The example's host over a new SQLite database with the example's tables, for one test.
    /// </summary>
    public static class TestHost
    {
        public static Host Create(Dictionary<string, string> settings = null)
        {
            settings = settings ?? new Dictionary<string, string>();
            settings["database"] = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N") + ".db");
            if (!settings.ContainsKey("smtp-port"))
            {
                settings["smtp-port"] = "25";
            }
            return Program.NewHost(settings);
        }
    }
}
