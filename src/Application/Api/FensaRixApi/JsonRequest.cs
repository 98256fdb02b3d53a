/*
 * Performs one HTTP call for a Request and returns the JSON response as the requested type,
 * logging request and response under a new correlation id per call. GET requests log their order
 * service type and POST requests their indented body. The response body is then logged indented
 * and deserialized. Failures are logged with the correlation id and rethrown unchanged.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using JsonFlatFileDataStore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FensaRix.Application.Api.Exceptions;
using FensaRix.Domain.Entities;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;

namespace FensaRix.Application.Api.FensaRixApi
{
    [Scoped(typeof(IJsonRequest))]
    public class JsonRequest : IJsonRequest
    {
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;

        public JsonRequest(IHttpClient httpClient)
        {
            _httpClient = httpClient;
            _logger = LogHost.GetLogger<JsonRequest>();
        }

        /// <summary>
        /// Exposes the instance logger so callers can open scopes on it.
        /// </summary>
        public ILogger GetScopedLogger() => _logger;

        public async Task<T> SendRequest<T>(Request request)
        {
            // Shared by the request, response and error entries of one call so they can be matched
            // in the log.
            var correlationId = Guid.NewGuid();

            // Stays empty if the failure comes before the body is read, so the error entry then
            // shows no response.
            var responseString = string.Empty;
            try
            {
                // Requests with other methods are sent without a request entry.
                if (request.Method == HttpMethod.Get)
                    LogGetRequest(request, correlationId);

                if (request.Method == HttpMethod.Post)
                    LogPostRequest(request, correlationId);

                // The request's own timeout is passed to the client.
                var content = await _httpClient.SendRequest(request.GetHttpRequestMessage(), request.Timeout)
                    .ConfigureAwait(false);

                responseString = await content.ReadAsStringAsync().ConfigureAwait(false);
                using (_logger.BeginScope($"CorrId:'{correlationId}'"))
                using (_logger.BeginScope($"{HttpScope.Response} '{request.ApiRoute}'"))
                {
                    // JToken.Parse throws JsonReaderException on a non-JSON body, which is caught
                    // below and logged with the raw text.
                    _logger.LogInformation("Content: \n" + JToken.Parse(responseString)
                        .ToString(Formatting.Indented));
                }

                // Reads the content a second time for deserialization.
                return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (JsonReaderException e)
            {
                // Covers a response that is not valid JSON, and also a POST body that fails to
                // parse while being logged.
                _logger.LogError(e, $"CorrelationId '{correlationId}' failed: {e.Message} " +
                    $"Cannot deserialize response. Response: \n{responseString}");
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged with its message only, without the stack trace.
                _logger.LogError($"CorrelationId '{correlationId}' failed: {e.Message}");
                throw;
            }
        }

        private void LogPostRequest(Request request, Guid correlationId)
        {
            using (_logger.BeginScope($"CorrId:'{correlationId}'"))
            using (_logger.BeginScope($"{HttpScope.Request} '{request.ApiRoute}'"))
            {
                // The product sync body is not logged, only a one-line note.
                if (request.ApiRoute == "UpdateProductsAndCategories")
                    _logger.LogInformation($"UpdateProductsAndCategories request sent");
                else
                {
                    _logger.LogInformation("Content: \n" + JToken.Parse(request.GetSerializedData())
                        .ToString(Formatting.Indented));
                }
            }
        }

        private void LogGetRequest(Request request, Guid correlationId)
        {
            using (_logger.BeginScope($"CorrId:'{correlationId}'"))
            using (_logger.BeginScope($"{HttpScope.Request} '{request.ApiRoute}'"))
            {
                // Only the order service type is logged for GET requests.
                _logger.LogInformation($"OrderType: '{request.OrderServiceType}'");
            }
        }
    }
}
