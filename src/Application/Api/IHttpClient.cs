/*
 * Sends an HTTP request message with an optional timeout and returns the response content.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FensaRix.Application.Api;

public interface IHttpClient
{
    Task<HttpContent> SendRequest(HttpRequestMessage httpRequestMessage, TimeSpan? timeout);
}
