using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Linq;
using CSharpAnalytics;
using RestApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Helix.Tests
{
    /// <summary>
    /// The hub started once for all tests by its own program (its service host and
    /// RestService.Start) on http://localhost:5000, in an application domain of its own as in its
    /// own process: Web API looks for controllers in every assembly its domain has loaded, and
    /// under Mono looking at the add-in's WPF types fails.
    /// </summary>
    public static class Hub
    {
        /// <summary>The billing stand-in, where the hub's settings point (http://localhost:5100).</summary>
        public static readonly Billing.BillingServer Billing = new Billing.BillingServer("http://localhost:5100");

        private static readonly Lazy<AppDomain> service = new Lazy<AppDomain>(() =>
        {
            var domain = AppDomain.CreateDomain("hub", null, AppDomain.CurrentDomain.SetupInformation);
            var program = typeof(RestService).Assembly.Location;
            new Thread(() => domain.ExecuteAssembly(program)) { IsBackground = true }.Start();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (Client.GetAsync("version").Result.IsSuccessStatusCode) break;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(100);
            }
            return domain;
        });

        /// <summary>The last event the hub's analytics client was given: its category and action.</summary>
        public static (string category, string action) LastAnalyticsEvent
        {
            get
            {
                service.Value.DoCallBack(HubDomain.ReadLastEvent);
                var tracked = (string[])service.Value.GetData("lastEvent");
                return (tracked[0], tracked[1]);
            }
        }

        public static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://localhost:5000/") };

        public static void EnsureStarted() => _ = service.Value;

        public static string Get(string route)
        {
            EnsureStarted();
            return Client.GetStringAsync(route).Result;
        }

        public static HttpResponseMessage Post(string route, string body)
        {
            EnsureStarted();
            return Client.PostAsync(route, new StringContent(body, Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>Removes what the hub stored under a name, as on a new machine.</summary>
        public static void Forget(string storeName)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RalveZo", "Helix", storeName + ".hlx");
            if (File.Exists(path))
                File.Delete(path);
        }
    }

    /// <summary>Runs in the hub's domain, where nothing of Hub's is started again.</summary>
    internal static class HubDomain
    {
        public static void ReadLastEvent()
        {
            var tracked = MeasurementAnalyticsClient.TrackedEvents.Last();
            AppDomain.CurrentDomain.SetData("lastEvent", new[] { tracked.Category, tracked.Action });
        }
    }
}
