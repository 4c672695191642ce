/*
 * Runs RestService as a Windows service through Topshelf, starting automatically under the
 * LocalSystem account. A system shutdown stops it the same way as a normal stop.
 */
using Topshelf;

namespace RestApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            HostFactory.Run(x =>
            {
                x.Service<RestService>(s =>
                {
                    s.ConstructUsing(() => new RestService());
                    s.WhenStarted((rs) => rs.Start());
                    s.WhenStopped((rs) => rs.Stop());
                    s.WhenShutdown((rs) => rs.Stop());
                });
                x.RunAsLocalSystem();
                x.StartAutomatically();

                x.SetServiceName("HelixHubService");
                x.SetDisplayName("HelixHubService");
            });
        }
    }
}
