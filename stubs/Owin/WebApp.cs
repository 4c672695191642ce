// Stand-in for Microsoft.Owin.Hosting: WebApp.Start<TStartup>(url) serves the Startup's pipeline
// on an HttpListener at that url until the returned object is disposed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            var startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            return new ListenerHost(url, app.Build());
        }
    }

    internal class ListenerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _pipeline;

        public ListenerHost(string url, HttpMessageHandler pipeline)
        {
            _pipeline = new HttpMessageInvoker(pipeline);
            _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            _listener.Start();
            Task.Run(AcceptLoop);
        }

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

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                using (var request = await ToRequestMessage(context.Request))
                using (var response = await _pipeline.SendAsync(request, CancellationToken.None))
                {
                    await WriteResponse(response, context.Response);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static async Task<HttpRequestMessage> ToRequestMessage(HttpListenerRequest source)
        {
            var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url);
            var body = new MemoryStream();
            await source.InputStream.CopyToAsync(body);
            request.Content = new ByteArrayContent(body.ToArray());
            foreach (string name in source.Headers.AllKeys)
            {
                var values = source.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values))
                    request.Content.Headers.TryAddWithoutValidation(name, values);
            }
            return request;
        }

        private static async Task WriteResponse(HttpResponseMessage source, HttpListenerResponse target)
        {
            target.StatusCode = (int)source.StatusCode;
            foreach (var header in source.Headers)
                target.Headers.Add(header.Key, string.Join(", ", header.Value));
            if (source.Content == null)
                return;
            target.ContentType = source.Content.Headers.ContentType?.ToString();
            var bytes = await source.Content.ReadAsByteArrayAsync();
            target.ContentLength64 = bytes.Length;
            await target.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
            _pipeline.Dispose();
        }
    }
}
