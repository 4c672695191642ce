// Stand-in for Owin (IAppBuilder) and the Web API OWIN adapter (UseWebApi): no OWIN host can be had here.
// A pipeline is a chain of HttpMessageHandlers: each DelegatingHandler added with Use wraps the next one,
// and UseWebApi ends the chain with Web API's own HttpServer from the served package.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a DelegatingHandler, or the HttpMessageHandler that ends the pipeline.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            return app.Use(new HttpServer(configuration));
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<HttpMessageHandler> _handlers = new List<HttpMessageHandler>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _handlers.Add(middleware as HttpMessageHandler
                ?? throw new ArgumentException("A middleware here is an HttpMessageHandler.", nameof(middleware)));
            return this;
        }

        /// <summary>The handlers chained in the order they were added.</summary>
        public HttpMessageHandler Build()
        {
            if (_handlers.Count == 0)
                throw new InvalidOperationException("The pipeline has no handler: call UseWebApi.");
            var last = _handlers[_handlers.Count - 1];
            for (int i = _handlers.Count - 2; i >= 0; i--)
            {
                var handler = _handlers[i] as DelegatingHandler
                    ?? throw new InvalidOperationException("Only the last handler may end the pipeline.");
                handler.InnerHandler = last;
                last = handler;
            }
            return last;
        }
    }
}
