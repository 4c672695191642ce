/*
 * Starts and stops the self-hosted web API. Start configures Stripe and the subscription service
 * address from the executable's config file, then listens on localhost port 5000 until Stop
 * disposes the host.
 */
using Helix.Hub;
using Microsoft.Owin.Hosting;
using Stripe;
using System;
using System.Configuration;

using Topshelf.Logging;

namespace RestApi
{
    public class RestService
    {
        private IDisposable _app;

        public void Start()
        {
            var settings = ConfigurationManager.OpenExeConfiguration(typeof(RestService).Assembly.Location).AppSettings.Settings;
            StripeConfiguration.ApiKey = Variables.StripeKey; // set first: a changed key drops the client
            // If the StripeApiBase or StripeServiceURI setting is missing, the indexer returns
            // null and Start throws before the host starts.
            StripeConfiguration.StripeClient = new StripeClient(Variables.StripeKey, apiBase: settings["StripeApiBase"].Value);
            StripeService.StripeServiceURI = settings["StripeServiceURI"].Value;
            _app = WebApp.Start<Startup>(@"http://localhost:5000");
        }

        public void Stop()
        {
            if(_app != null)
                _app.Dispose();
        }
    }
}
