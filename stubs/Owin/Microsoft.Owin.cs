// Stand-in for Microsoft.Owin: OwinMiddleware and the request/response context as RequestLoggingMiddleware
// and the Web API / Nancy bridges use them. The response is buffered; the host sends it when the chain is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Owin;

public abstract class OwinMiddleware
{
    protected OwinMiddleware(OwinMiddleware next)
    {
        Next = next;
    }

    protected OwinMiddleware Next { get; set; }

    public abstract Task Invoke(IOwinContext context);
}

public interface IOwinContext
{
    IOwinRequest Request { get; }
    IOwinResponse Response { get; }
}

public interface IOwinRequest
{
    string Method { get; }
    Uri Uri { get; }
    IDictionary<string, string[]> Headers { get; }
    Stream Body { get; set; }
}

public interface IOwinResponse
{
    int StatusCode { get; set; }
    string ReasonPhrase { get; set; }
    IDictionary<string, string[]> Headers { get; }
    /// <summary>
    /// Body has only a getter here, while Microsoft.Owin's IOwinResponse lets the body stream be
    /// replaced.
    /// </summary>
    Stream Body { get; }
}

internal class OwinContext : IOwinContext
{
    public OwinContext(OwinRequest request)
    {
        Request = request;
    }

    public IOwinRequest Request { get; }
    public IOwinResponse Response { get; } = new OwinResponse();
}

internal class OwinRequest : IOwinRequest
{
    public string Method { get; set; }
    public Uri Uri { get; set; }
    public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    public Stream Body { get; set; }
}

internal class OwinResponse : IOwinResponse
{
    public int StatusCode { get; set; } = 200;
    public string ReasonPhrase { get; set; }
    public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    public Stream Body { get; } = new MemoryStream();
}
