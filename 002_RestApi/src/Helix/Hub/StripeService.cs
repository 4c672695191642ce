/*
 * Calls a separate subscription service over HTTP with RestSharp. One call creates a customer from
 * an email and a name; the other requests a subscription for a customer id. Both send the
 * CustomerData shape as JSON to the static base address, which RestService.Start replaces with a
 * value from configuration before the web host starts.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace Helix.Hub
{
    public class StripeService
    {
        /// <summary>
        /// Returns the service's reply deserialized as CustomerData. The request body sends
        /// customer_id as null because Id is unset, so callers read the new Id from the reply.
        /// </summary>
        public static CustomerData CreateCustomer(string email, string name = "")
        {
            var client = new RestClient(StripeServiceURI + "/customers");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Token", "YOUR_ACCESS_TOKEN");

            CustomerData newCustomer = new CustomerData() { Email = email, Name = name };

            request.AddParameter("application/json", JsonConvert.SerializeObject(newCustomer), ParameterType.RequestBody);
            IRestResponse result = client.Execute(request);

            return JsonConvert.DeserializeObject<CustomerData>(result.Content, new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
        }       
        /// <summary>
        /// Posts to a path that ends in the price id, with a body holding only customer_id. The
        /// response is not read.
        /// </summary>
        public static void AddSubscription(string id)
        {
            var priceId = "YOUR_STRIPE_PRICE_ID";

            var client = new RestClient(StripeServiceURI + "/subscriptions/" + priceId);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Token", "YOUR_ACCESS_TOKEN");

            CustomerData customerData = new CustomerData() { Id = id};
            request.AddParameter("application/json", JsonConvert.SerializeObject(customerData), ParameterType.RequestBody);
            client.Execute(request);
        }

        /// <summary>
        /// Replaced at service start with the StripeServiceURI setting.
        /// </summary>
        public static string StripeServiceURI = "https://subscription-service.example";
    }
}
