// Stand-in for Microsoft.Owin.Hosting: WebApp.Start serves an OWIN app on System.Net.HttpListener
// until the returned IDisposable is disposed, which stops the listener and frees the port.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting;

/// <summary>
/// Runs the startup callback once to build the middleware chain, and starts the listener in the
/// Server constructor. Each accepted request gets its own task, which wraps it in an OwinContext,
/// runs the chain, and copies the status, headers and body back. If the app throws, the response is
/// a 500 whose body is the exception text.
/// </summary>
public static class WebApp
{
    public static IDisposable Start(string url, Action<IAppBuilder> startup)
    {
        var builder = new AppBuilder();
        startup(builder);
        return new Server(url, builder.Build());
    }

    private class Server : IDisposable
    {
        private static readonly string[] SkippedHeaders = { "Content-Length", "Content-Type", "Transfer-Encoding", "Connection", "Keep-Alive" };

        private readonly HttpListener _listener = new();
        private readonly OwinMiddleware _app;

        public Server(string url, OwinMiddleware app)
        {
            _app = app;
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext listenerContext)
        {
            var request = new OwinRequest
            {
                Method = listenerContext.Request.HttpMethod,
                Uri = listenerContext.Request.Url,
                Body = listenerContext.Request.InputStream
            };
            foreach (string name in listenerContext.Request.Headers)
                request.Headers[name] = listenerContext.Request.Headers.GetValues(name);

            var context = new OwinContext(request);
            var response = listenerContext.Response;
            try
            {
                await _app.Invoke(context).ConfigureAwait(false);
                Send(context.Response, response);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.ContentType = "text/plain; charset=utf-8";
                var bytes = System.Text.Encoding.UTF8.GetBytes(ex.ToString());
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private static void Send(IOwinResponse owinResponse, HttpListenerResponse response)
        {
            response.StatusCode = owinResponse.StatusCode;
            if (owinResponse.ReasonPhrase != null)
                response.StatusDescription = owinResponse.ReasonPhrase;
            foreach (var header in owinResponse.Headers)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    response.ContentType = string.Join(", ", header.Value);
                else if (Array.FindIndex(SkippedHeaders, x => x.Equals(header.Key, StringComparison.OrdinalIgnoreCase)) < 0)
                    foreach (var value in header.Value)
                        response.AppendHeader(header.Key, value);
            }

            // The app's body is read as a filled MemoryStream and copied whole after the app
            // finishes, with its length as Content-Length, whereas the Katana HttpListener host
            // writes the body straight to the listener's output stream as the app produces it.
            var body = (MemoryStream)owinResponse.Body;
            response.ContentLength64 = body.Length;
            body.Position = 0;
            body.CopyTo(response.OutputStream);
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
