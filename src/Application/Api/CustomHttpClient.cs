/*
 * Sends HTTP requests through one HttpClient with a per-call timeout and returns the body only for
 * a 200 response. SendRequest sends the request, and ValidateResponse turns any other status into
 * NotSuccessStatusCodeException. On any failure the catch logs the URL and lets
 * ValidateErrorContent turn a JSON error body into FensaRixResponseException. It then has the
 * connection service check connectivity and maps cancellation to HttpTimeoutException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FensaRix.Application.Api.Exceptions.NetworkExceptions;
using FensaRix.Application.Dtos.Api;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.InternetConnection;

namespace FensaRix.Application.Api;

[Singletone(typeof(IHttpClient))]
public class CustomHttpClient : IHttpClient
{
    private IInternetConnectionService _internetConnectionService;

    /// <summary>
    /// 20 total seconds timeout each http request
    /// </summary>
    private readonly TimeSpan _defaultHttpTimeout;

    private readonly HttpClient _httpClient;

    private readonly ILogger _logger;

    public CustomHttpClient(IInternetConnectionService internetConnectionService)
    {
        _internetConnectionService = internetConnectionService;
        // Used when a caller passes a null timeout. It is enforced by a cancellation token, not by
        // HttpClient.Timeout, whose default of 100 seconds is longer.
        _defaultHttpTimeout = TimeSpan.FromSeconds(20);
        _httpClient = new HttpClient();
        _logger = LogHost.GetLogger<CustomHttpClient>();
    }

    static CustomHttpClient()
    {
        static void SetTlsForWindows7AndOlder()
        {
            // Versions 6.0 and 6.1 match, so Windows 7, which reports 6.1, gets TLS 1.2. A version
            // of 6.2 or later leaves the protocol setting untouched.
            if (Environment.OSVersion.Version is { Major: 6, Minor: < 2 })
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }

        SetTlsForWindows7AndOlder();
    }

    public async Task<HttpContent> SendRequest(
        HttpRequestMessage httpRequestMessage,
        TimeSpan? timeout)
    {
        HttpResponseMessage response = null;
        using var timeoutToken = new System.Threading.CancellationTokenSource(timeout ?? _defaultHttpTimeout);
        try
        {
            // ResponseContentRead buffers the whole body first, so ValidateResponse and then
            // ValidateErrorContent can each read it.
            response = await _httpClient
                .SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead, timeoutToken.Token)
                .ConfigureAwait(false);
            await ValidateResponse(response).ConfigureAwait(false);
            return response.Content;
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, $"Url: {httpRequestMessage.RequestUri}.");
            if (response != null)
            {
                // If the body holds a JSON error, this throws FensaRixResponseException, and the
                // connection check and rethrow below are skipped.
                await ValidateErrorContent(response).ConfigureAwait(false);
            }

            await _internetConnectionService.CheckInternetConnection().ConfigureAwait(false);
            switch (e)
            {
                // A token cancelled at the deadline surfaces as OperationCanceledException or its
                // subclass TaskCanceledException.
                case OperationCanceledException:
                    throw new HttpTimeoutException("Http timeout");
                default:
                    throw;
            }
        }
    }

    public async Task ValidateErrorContent(HttpResponseMessage response)
    {
        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(content))
        {
            return;
        }

        DefaultResponse defaultResponse;
        try
        {
            _logger.LogInformation("Error content:\n" + JToken.Parse(content)
                .ToString(Formatting.Indented));

            // A body of literal null deserializes to null and raises InvalidOperationException,
            // which the JsonException catch does not handle.
            defaultResponse = JsonConvert.DeserializeObject<DefaultResponse>(content) ??
                              throw new InvalidOperationException(
                                  "Cannot deserialize response. Response: \n" + content);
        }
        catch (JsonException)
        {
            _logger.LogInformation("Error content:\n" + content);
            return;
        }
        // Any parsed JSON body ends here whatever its Status, so the server's ErrorMessage
        // replaces the original exception.
        throw new FensaRixResponseException(defaultResponse.ErrorMessage);
    }

    private static async Task ValidateResponse(HttpResponseMessage response)
    {
        // Only 200 counts as success. A 201 or 204 also throws, carrying the body text and the
        // status code.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            var message = $"Response StatusCode: '{response.StatusCode}'";
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new Exceptions.NotSuccessStatusCodeException(message, responseString, response.StatusCode);
        }
    }
}
