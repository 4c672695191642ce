/*
 * Exercises the hub's user endpoints against a billing fake. Login returns a customer id, a
 * repeated login reuses that id, and checkout gives a session link only while someone is logged
 * in. The status endpoint mirrors whatever subscription state is set on the billing side. Login
 * state lives in the shared Hub client, so the second test logs out first to start with no user.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Helix.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// The login response body is a JSON string, so the quotes are trimmed to leave the bare
        /// id.
        /// </summary>
        private static string Login(string email) => Hub.Post("users/login", email).Content.ReadAsStringAsync().Result.Trim('"');

        private static JObject Status() => JObject.Parse(Hub.Get("users/me/status"));

        [Fact]
        public void LoginMeCheckoutLogout()
        {
            // A fresh GUID keeps the address unused, so the first login creates a new customer.
            string email = "flow-" + Guid.NewGuid().ToString("N") + "@example.com";
            string id = Login(email);
            Assert.StartsWith("cus_", id);
            Assert.Equal(email, Hub.Get("users/me"));

            // Counting customers around the second login checks that it reuses the existing
            // customer.
            int customers = Hub.Billing.CustomerCount;
            Assert.Equal(id, Login(email));
            Assert.Equal(customers, Hub.Billing.CustomerCount);

            Assert.StartsWith("http://localhost:5100/checkout/cs_", Hub.Get("users/checkout").Trim('"'));

            Hub.Get("users/me/logout");
            // After logout, users/me returns an empty body and checkout answers 404.
            Assert.Equal("", Hub.Get("users/me"));
            Assert.Equal(HttpStatusCode.NotFound, Hub.Client.GetAsync("users/checkout").Result.StatusCode);
        }

        [Fact]
        public void StatusFollowsTheSubscription()
        {
            Hub.Get("users/me/logout");
            Assert.Equal("", (string)Status()["status"]);

            string id = Login("status-" + Guid.NewGuid().ToString("N") + "@example.com");
            Assert.Equal("", (string)Status()["status"]);
            Assert.Equal("", (string)Status()["trial_end"]);

            var trialEnd = new DateTime(2027, 1, 31, 12, 0, 0, DateTimeKind.Utc);
            Hub.Billing.SetSubscriptionStatus(id, "trialing", trialEnd);
            Assert.Equal("trialing", (string)Status()["status"]);
            // trial_end is compared with DateTime.ToString(), so the expected text follows the
            // current culture's format.
            Assert.Equal(trialEnd.ToString(), (string)Status()["trial_end"]);

            Hub.Billing.SetSubscriptionStatus(id, "active");
            Assert.Equal("active", (string)Status()["status"]);
            Assert.Equal("", (string)Status()["trial_end"]);
        }
    }
}
