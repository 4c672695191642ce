/*
 * Tracks which Stripe customer is logged in on this machine and reports that customer's
 * subscription state. Login looks up the customer by email in Stripe, creates one through
 * StripeService if needed, and requests a subscription when none is trialing or active. It then
 * saves the email and customer id in the registry. The me, status and checkout routes read those
 * saved values, so they depend on a prior login; logout blanks them.
 */
using Helix.Hub;
using Newtonsoft.Json;
using Stripe;
using Stripe.Checkout;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Win32;
using System.Text;

namespace Helix.Hub
{
    public class UsersController : ApiController
    {
        /// <summary>
        /// Returns the stored email as the body, or an empty body when no login has been saved.
        /// </summary>
        [HttpGet, Route("users/me")]
        public async Task<HttpResponseMessage> GetCurrentUser()
        {
            string email = ReadFromHelixRegistry("user");
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(email, Encoding.UTF8, "application/json");
            return resp;
        }

        /// <summary>
        /// Answers with an empty status and trial end both when no customer id is stored and when
        /// Stripe returns no customer.
        /// </summary>
        [HttpGet, Route("users/me/status")]
        public async Task<HttpResponseMessage> GetCurrentUserStatus()
        {
            // The API key is set from the shared Variables value on every route that talks to
            // Stripe.
            StripeConfiguration.ApiKey = Variables.StripeKey;

            string customerId = ReadFromHelixRegistry("userId");
            HttpResponseMessage resp = new HttpResponseMessage();
            if (string.IsNullOrEmpty(customerId))
            {
                resp.Content = new StringContent(JsonConvert.SerializeObject(new HelixSubscriptionStatus("", "")), Encoding.UTF8, "application/json");
                return resp;
            }
            var customer = GetCustomerById(customerId);
            if (customer == null)
            {
                resp.Content = new StringContent(JsonConvert.SerializeObject(new HelixSubscriptionStatus("","")), Encoding.UTF8, "application/json");
                return resp;
            }

            var status = GetHelixSubscriptionStatus(customer);

            resp.Content = new StringContent(JsonConvert.SerializeObject(status), Encoding.UTF8, "application/json");
            return resp;
        }

        /// <summary>
        /// Walks the customer's subscriptions in the order Stripe lists them and stops at the first
        /// one that has an item with the configured price and is trialing or active. Any other
        /// status leaves status empty, so scanning continues. Example: a canceled subscription
        /// followed by a trialing one, both with the price, yields "trialing" and that
        /// subscription's trial end; with no match, both fields are empty.
        /// </summary>
        private HelixSubscriptionStatus GetHelixSubscriptionStatus(Customer customer)
        {
            var listOptions = new SubscriptionListOptions
            {
                Customer = customer.Id,
            };
            var subscriptionService = new SubscriptionService();
            StripeList<Subscription> subscriptionList = subscriptionService.List(
              listOptions
            );
            string status = "";
            string trialEnd = "";
            foreach (var subscription in subscriptionList)
            {
                var subscriptionItems = subscription.Items.Data;
                foreach (var subscriptionItem in subscriptionItems)
                {
                    if (subscriptionItem.Price.Id == Variables.HelixPriceId)
                    {
                        if (subscription.Status == "trialing")
                        {
                            // ToString on the trial end follows the current culture's date format.
                            trialEnd = subscription.TrialEnd.ToString();
                            status = subscription.Status;
                        }
                        // Active clears any trial end and ends the item loop; the check below then
                        // ends the subscription loop.
                        if (subscription.Status == "active")
                        {
                            trialEnd = "";
                            status = subscription.Status;
                            break;
                        }
                    }
                }
                // A trialing match also ends the search here, but only after the remaining items
                // of that subscription have been checked.
                if (!string.IsNullOrEmpty(status))
                {
                    break;
                }
            }
            return new HelixSubscriptionStatus(status, trialEnd);
        }

        private Customer GetCustomerById(string id)
        {
            var service = new CustomerService();
            return service.Get(id);
        }

        /// <summary>
        /// Asks Stripe for at most one customer with this email. When several customers share the
        /// email, the first one Stripe lists is used; when there are none, the result is null.
        /// </summary>
        private Customer GetCustomerByEmail(string email)
        {
            var options = new CustomerListOptions
            {
                Limit = 1,
                Email = email
            };
            var service = new CustomerService();
            StripeList<Customer> customers = service.List(
              options
            );
            return customers.FirstOrDefault();
        }

        [HttpPost, Route("users/login")]
        public async Task<string> UserLogin(HttpRequestMessage request)
        {
            StripeConfiguration.ApiKey = Variables.StripeKey;

            // The body is used as the email text itself, not parsed as JSON, so a quoted JSON
            // string would keep its quotes.
            string email = await request.Content.ReadAsStringAsync();
            var customer = GetCustomerByEmail(email);
            string userId = "";
            if (customer == null)
            {              
                // A newly created customer always gets a subscription request.
                var customerData = StripeService.CreateCustomer(email);
                StripeService.AddSubscription(customerData.Id);
                userId = customerData.Id;
            }
            else
            {
                var status = GetHelixSubscriptionStatus(customer);
                // An existing customer gets a subscription request only when it has no trialing or
                // active subscription with the price.
                if (string.IsNullOrEmpty(status.Status))
                {
                    StripeService.AddSubscription(customer.Id);
                }
                userId = customer.Id;
            }

            // The registry is written only after the Stripe calls return, so an exception there
            // leaves the previous login in place.
            WriteToHelixRegistry("user", email);
            WriteToHelixRegistry("userId", userId);

            return userId;
        }

        [HttpGet, Route("users/checkout")]
        public async Task<string> UserCheckout(HttpRequestMessage request)
        {
            StripeConfiguration.ApiKey = Variables.StripeKey;
            // Without a stored login there is no customer to bill, so the route answers 404.
            string customerId = ReadFromHelixRegistry("userId");
            if (string.IsNullOrEmpty(customerId))
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // Builds a subscription-mode checkout for one unit of the configured price. The
            // success and cancel pages report the outcome through the status query value.
            var options = new SessionCreateOptions
            {
                Customer = customerId,
                SuccessUrl = "http://localhost:8080?status=success",
                CancelUrl = "http://localhost:8080?status=cancelled",
                LineItems = new System.Collections.Generic.List<SessionLineItemOptions>
  {
    new SessionLineItemOptions
    {
      Price = Variables.HelixPriceId,
      Quantity = 1,
    },
  },
                Mode = "subscription",
            };
            var service = new SessionService();
            Session session = await service.CreateAsync(options);
            // Returns the hosted checkout page URL as text for the client to open.
            return session.Url;
        }

        [HttpGet, Route("users/me/logout")]
        public async Task<string> UserLogout(HttpRequestMessage request)
        {
            StripeConfiguration.ApiKey = Variables.StripeKey;
            // Logout overwrites both values with empty strings instead of deleting them; the
            // reader treats empty and missing values alike.
            WriteToHelixRegistry("user", "");
            WriteToHelixRegistry("userId", "");

            return "";
        }

        private void WriteToHelixRegistry(string keyName, string value)
        {
            // CreateSubKey opens the key for writing and creates it first if it is absent. The key
            // lives under the current-user hive of the account the process runs as.
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Helix");
            key.SetValue(keyName, value);
            key.Close();
        }
        private string ReadFromHelixRegistry(string keyName)
        {
            // OpenSubKey returns null when the key does not exist yet, for example before the
            // first login; the method then returns an empty string.
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Helix");
            string value = "";
            if (key != null)
            {
                var storedValue = key.GetValue(keyName);
                if (storedValue != null)
                {
                    value = storedValue.ToString();
                }
                key.Close();
            }
            return value;
        }
    }
}
