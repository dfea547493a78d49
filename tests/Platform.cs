using System;
using Norrovia.Data;
using Norrovia.DataProcessing.Updates;
using Norrovia.Environment;
using Norrovia.Security.UserManagement;
using Xunit;

// Job 1's test drops the tables, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norrovia.DataProcessing.Tests
{
    /// <summary>
    /// Does the host's part: applies the module's updates and sets the current request.
    /// </summary>
    internal static class Platform
    {
        public static void ApplyUpdates()
        {
            foreach (var update in new DataProcessingUpdateProvider().GetUpdates())
            {
                update.Apply();
            }
        }

        public static Request BeginRequest(User user = null, string visitorId = null)
        {
            var request = new Request { Url = new Uri("https://shop.example/privacy"), UserAgent = "Tests", UserHostAddress = "198.51.100.7" };
            if (visitorId != null)
            {
                request.Headers["Cookie"] = "theme=dark; Norrovia=VisitorId=" + visitorId;
            }

            Context.Current = new Context(request) { ExtranetUser = user };
            return request;
        }

        public static object Sql(string text, params object[] args)
        {
            var commands = new CommandBuilder();
            commands.Add(text, args);
            return Database.ExecuteScalar(commands);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
