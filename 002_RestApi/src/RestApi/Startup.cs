using Owin;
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
            app.UseCors(CorsOptions.AllowAll);
            // Configure Web API for self-host. 
            HttpConfiguration config = ConfigureApi();

            app.UseWebApi(config);
        }

        private HttpConfiguration ConfigureApi()
        {
            // Configure routes for everything
            HttpConfiguration config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();

            config.Services.Replace(typeof(System.Web.Http.ExceptionHandling.IExceptionHandler), new HelixHubException());

            return config;
        }
    }
}
