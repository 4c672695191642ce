using System;
using System.IO;
using System.Net.Http;
using System.Text;
using RestApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Helix.Tests
{
    /// <summary>The hub started once for all tests, through its own service start, on http://localhost:5000.</summary>
    public static class Hub
    {
        /// <summary>The billing stand-in, where the hub's settings point (http://localhost:5100).</summary>
        public static readonly Billing.BillingServer Billing = new Billing.BillingServer("http://localhost:5100");

        private static readonly Lazy<RestService> service = new Lazy<RestService>(() =>
        {
            var s = new RestService();
            s.Start();
            return s;
        });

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
}

namespace Helix.Tests
{
    internal static class HubFirst
    {
        /// <summary>
        /// Web API looks for its controllers among the loaded assemblies when it answers its first
        /// request, and under Mono looking at the add-in's WPF types fails: so the hub answers a
        /// first request as the test assembly loads, before any test loads the add-in.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => Hub.Get("version");
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
