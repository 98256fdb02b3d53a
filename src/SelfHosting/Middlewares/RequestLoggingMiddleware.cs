/*
 * Logs each request's method, path with query and body, passes it on, then logs the response
 * status, tying both entries together with a fresh correlation GUID.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.SelfHosting.Middlewares;

public class RequestLoggingMiddleware : OwinMiddleware
{
	private readonly ILogger<RequestLoggingMiddleware> _logger = LogHost.GetLogger<RequestLoggingMiddleware>();

	public RequestLoggingMiddleware(OwinMiddleware next)
		: base(next)
	{
	}

	public override async Task Invoke(IOwinContext context)
	{
		Guid correlationId = Guid.NewGuid();
		await LogRequest(context.Request, correlationId).ConfigureAwait(continueOnCapturedContext: false);
		await Next.Invoke(context).ConfigureAwait(continueOnCapturedContext: false);
		// Skipped when a later middleware throws, since the exception leaves Invoke before this
		// line.
		LogResponse(context.Response, correlationId);
	}

	private async Task LogRequest(IOwinRequest request, Guid correlationId)
	{
		using StreamReader streamReader = new StreamReader(request.Body);
		string text = await streamReader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
		// Reading drains the original stream and disposing the reader closes it, so the body is
		// replaced with an in-memory copy that later middleware can still read.
		request.Body = new MemoryStream(Encoding.UTF8.GetBytes(text));
		try
		{
			// JSON bodies are logged indented and an empty body as {}.
			text = ((!string.IsNullOrEmpty(text)) ? JToken.Parse(text).ToString(Formatting.Indented) : "{}");
		}
		catch (JsonReaderException)
		{
			// Not JSON, such as form data: logged as it came.
		}
		_logger.LogInformation("{HttpMethod} {PathAndQuery}. CorrelationId {CorrelationId}\n{Body}", request.Method, request.Uri.PathAndQuery, correlationId, text);
	}

	private void LogResponse(IOwinResponse response, Guid correlationId)
	{
		_logger.LogInformation("Response {StatusCode} {ReasonPhrase}. CorrelationId {CorrelationId}", response.StatusCode, GetReasonPhrase(response.StatusCode), correlationId);
	}

	private static string GetReasonPhrase(int statusCode)
	{
		// Uses the HttpStatusCode enum name, so 404 gives NotFound, while a code with no member,
		// such as 299, gives the number itself.
		return ((HttpStatusCode)statusCode).ToString();
	}
}
