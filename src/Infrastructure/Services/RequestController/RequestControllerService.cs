/*
 * Sends API requests so that two requests for the same order and route do not run at the same
 * time. Requests without an order go straight through. Other requests are keyed by route and order
 * id in a static dictionary. A new request waits for the task already registered under its key and
 * then registers its own task. In the finally block it removes the entry only if the entry still
 * holds that task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Domain.Entities;

namespace FensaRix.Infrastructure.Services.RequestController
{
    [Singletone(typeof(IRequestControllerService))]
    public class RequestControllerService : IRequestControllerService
    {
        /// <summary>
        /// Static, so every instance shares the same in-flight table.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Task<dynamic>> ExecutingRequests = new ConcurrentDictionary<string, Task<dynamic>>();
        private readonly IJsonRequest _jsonRequest;
        private readonly ILogger _logger;

        public RequestControllerService(IJsonRequest jsonRequest)
        {
            _jsonRequest = jsonRequest;
            _logger = LogHost.GetLogger<RequestControllerService>();
        }

        public async Task<T> SendRequest<T>(Request request)
        {
            // Wraps the typed call as Task<dynamic>, which lets tasks of any T share one
            // dictionary; the result is converted back to T on return.
            async Task<dynamic> SendRequestTask()
            {
                return await _jsonRequest.SendRequest<T>(request).ConfigureAwait(false);
            }

            if (request.IikoOrder == null)
            {
                return await SendRequestTask().ConfigureAwait(false);
            }

            var requestKey = GetKeyFrom(request.IikoOrder.Id, request.ApiRoute);
            Task<dynamic> ownRequest = null;
            try
            {
                var exist = ExecutingRequests.TryGetValue(requestKey, out var executingRequest);
                _logger.LogInformation($"Key: {requestKey}, [{ExecutingRequests.Count}]Dictionary: {string.Join(", ", ExecutingRequests.Keys)}");
                if (exist)
                {
                    if (executingRequest == null)
                    {
                        throw new InvalidOperationException($"Executing request exist but was null for '{requestKey}'");
                    }
                    _logger.LogInformation($"Exist, wait. Key: {requestKey}, [{ExecutingRequests.Count}]Dictionary: {string.Join(", ", ExecutingRequests.Keys)}");
                    // WhenAny on a single task waits for it to finish without rethrowing its
                    // exception, so an earlier failed request does not fail this one.
                    await Task.WhenAny(executingRequest).ConfigureAwait(false);
                }
                _logger.LogInformation($"Add. Key: {requestKey}, [{ExecutingRequests.Count}]Dictionary: {string.Join(", ", ExecutingRequests.Keys)}");
                // The indexer overwrites whatever entry exists for the key.
                ExecutingRequests[requestKey] = ownRequest = SendRequestTask();
                _logger.LogInformation($"[{ExecutingRequests.Count}]Dictionary: {string.Join(", ", ExecutingRequests.Keys)}");

                return await ownRequest
                    .ConfigureAwait(false);
            }
            finally
            {
                // Removal through ICollection deletes only when both key and value match, so an
                // entry already replaced by a later request stays; if an exception came before
                // assignment, ownRequest is null and no task entry matches.
                _logger.LogInformation($"Remove. Key: {requestKey}, [{ExecutingRequests.Count}]Dictionary: {string.Join(", ", ExecutingRequests.Keys)}");
                ((ICollection<KeyValuePair<string, Task<dynamic>>>)ExecutingRequests).Remove(new KeyValuePair<string, Task<dynamic>>(requestKey, ownRequest));
            }
        }

        /// <summary>
        /// Produces keys such as "route/&lt;order guid&gt;", so the same route for different orders
        /// never collides.
        /// </summary>
        private static string GetKeyFrom(Guid orderId, string apiRoute)
        {
            return $"{apiRoute}/{orderId}";
        }
    }
}
