// Stand-in for the billing services the hub calls: Stripe's API and the product's subscription service.
// A billing service is not rebuilt here: this small local server keeps customers and subscriptions in memory
// and answers just the calls the hub makes. It answers unpaid: a subscription it makes is "incomplete",
// and only a test's own call to SetSubscriptionStatus makes one active or trialing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Billing
{
    public class BillingServer : IDisposable
    {
        private class Customer { public string Id, Email, Name; }
        private class Subscription { public string Id, CustomerId, PriceId, Status = "incomplete"; public DateTime? TrialEnd; }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Customer> _customers = new List<Customer>();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private int _nextId;

        public string Url { get; }

        public BillingServer(string url)
        {
            Url = url.TrimEnd('/');
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>For tests only: sets the status (and trial end) of every subscription of a customer.</summary>
        public void SetSubscriptionStatus(string customerId, string status, DateTime? trialEnd = null)
        {
            lock (_customers)
                foreach (var s in _subscriptions.Where(s => s.CustomerId == customerId))
                {
                    s.Status = status;
                    s.TrialEnd = trialEnd;
                }
        }

        public int CustomerCount { get { lock (_customers) return _customers.Count; } }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            int status = 200;
            object answer;
            lock (_customers)
            {
                answer = Answer(request.HttpMethod, path, query, body);
                if (answer == null)
                {
                    status = 404;
                    answer = new { error = new { type = "invalid_request_error", message = "No such resource: " + path } };
                }
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Answer(string method, string path, NameValueCollection query, string body)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (method == "POST" && path == "/customers")
                return CreateCustomer(JObject.Parse(body));
            if (method == "POST" && parts.Length == 2 && parts[0] == "subscriptions")
                return Subscribe((string)JObject.Parse(body)["customer_id"], parts[1]);
            if (method == "GET" && path == "/v1/customers")
                return List(_customers.Where(c => query["email"] == null || c.Email == query["email"])
                    .Take(int.TryParse(query["limit"], out var limit) ? limit : 10).Select(StripeCustomer));
            if (method == "GET" && parts.Length == 3 && parts[1] == "customers")
                return _customers.Where(c => c.Id == parts[2]).Select(StripeCustomer).FirstOrDefault();
            if (method == "GET" && path == "/v1/subscriptions")
                return List(_subscriptions.Where(s => s.CustomerId == query["customer"]).Select(StripeSubscription));
            if (method == "POST" && path == "/v1/checkout/sessions")
                return CheckoutSession(HttpUtility.ParseQueryString(body));
            return null;
        }

        private string NewId(string prefix) => prefix + "_" + (++_nextId).ToString("D6");

        private object CreateCustomer(JObject data)
        {
            var customer = new Customer { Id = NewId("cus"), Email = (string)data["email"], Name = (string)data["name"] };
            _customers.Add(customer);
            return new { customer_id = customer.Id, email = customer.Email, name = customer.Name };
        }

        private object Subscribe(string customerId, string priceId)
        {
            if (_customers.All(c => c.Id != customerId))
                return null;
            var subscription = new Subscription { Id = NewId("sub"), CustomerId = customerId, PriceId = priceId };
            _subscriptions.Add(subscription);
            return StripeSubscription(subscription);
        }

        private object CheckoutSession(NameValueCollection form)
        {
            if (_customers.All(c => c.Id != form["customer"]))
                return null;
            string id = NewId("cs");
            return new { id, @object = "checkout.session", customer = form["customer"], mode = form["mode"], url = Url + "/checkout/" + id };
        }

        private static object List(IEnumerable<object> data) =>
            new { @object = "list", data = data.ToList(), has_more = false };

        private static object StripeCustomer(Customer c) =>
            new { id = c.Id, @object = "customer", email = c.Email, name = c.Name };

        private static object StripeSubscription(Subscription s) => new
        {
            id = s.Id,
            @object = "subscription",
            customer = s.CustomerId,
            status = s.Status,
            trial_end = s.TrialEnd.HasValue ? (long?)new DateTimeOffset(s.TrialEnd.Value, TimeSpan.Zero).ToUnixTimeSeconds() : null,
            items = List(new[] { new { id = "si" + s.Id.Substring(3), @object = "subscription_item", price = new { id = s.PriceId, @object = "price" } } }),
        };

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
