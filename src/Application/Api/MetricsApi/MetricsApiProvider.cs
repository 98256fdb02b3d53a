/*
 * Registered as the singleton IMetricsApiProvider, it sends billing data by building a POST
 * MetricsRequest on the "billing" route. It hands the request's HTTP message and timeout to the
 * injected HTTP client. The returned content is never read; the caller only awaits completion.
 */
using System.Net.Http;
using System.Threading.Tasks;
using FensaRix.Domain.Entities.Metrics;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Application.Api.MetricsApi;

[Singletone(typeof(IMetricsApiProvider))]
public class MetricsApiProvider : IMetricsApiProvider
{
    private readonly IHttpClient _httpClient;

    public MetricsApiProvider(IHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task SendMetrics(FensaRixBilling fensaRixBilling)
    {
        var request = new MetricsRequest("billing", HttpMethod.Post) { Data = fensaRixBilling };

        return _httpClient.SendRequest(request.GetHttpRequestMessage(), request.Timeout);
    }
}
