using Owin;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http;
using Microsoft.Owin.Cors;

namespace RestApi
{
    public class Startup
    {
        // This code configures Web API. The Startup class is specified as a type
        // parameter in the WebApp.Start method.
        public void Configuration(IAppBuilder app)
        {
            // Only pages served from this machine's hub may read its answers across origins.
            var policy = new CorsPolicy { AllowAnyHeader = true, AllowAnyMethod = true };
            policy.Origins.Add("http://localhost:5000");
            policy.Origins.Add("http://127.0.0.1:5000");
            app.UseCors(new CorsOptions { PolicyProvider = new CorsPolicyProvider { PolicyResolver = request => Task.FromResult(policy) } });
            // Configure Web API for self-host. 
            HttpConfiguration config = ConfigureApi();

            app.UseWebApi(config);
        }

        private HttpConfiguration ConfigureApi()
        {
            // Configure routes for everything
            HttpConfiguration config = new HttpConfiguration();
            // Routes come only from the Route attributes on the controllers.
            config.MapHttpAttributeRoutes();

            // Replaces Web API's default handler for exceptions not handled elsewhere.
            config.Services.Replace(typeof(System.Web.Http.ExceptionHandling.IExceptionHandler), new HelixHubException());

            return config;
        }
    }
}
