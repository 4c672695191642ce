/*
 * Holds the Stripe API key and the price id used to find and sell subscriptions.
 */
namespace Helix.Hub
{
    public static class Variables
    {
        // HELIX PROJECT API
        public static string StripeKey = "YOUR_STRIPE_API_KEY";
        public static string HelixPriceId = "YOUR_STRIPE_PRICE_ID";
    }
}
