// Stand-in for the billing services (see BillingServer): serves them on a local address until Ctrl+C.
using System;
using System.Threading;

namespace Billing
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://localhost:5100";
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            using (new BillingServer(url))
            {
                Console.WriteLine("Billing stand-in (answers unpaid) on " + url + "; press Ctrl+C to stop.");
                stopped.WaitOne();
            }
        }
    }
}
