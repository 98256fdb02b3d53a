/*
 * Describes one call to the metrics API by route and HTTP method, and turns it into an
 * HttpRequestMessage whose URL is built from that route.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;

namespace FensaRix.Domain.Entities.Metrics;

public record MetricsRequest(string ApiRoute, HttpMethod Method)
{
    private string ServerUrl => $"https://metrics-api.example/api/v1/{ApiRoute}";
    public object Data { get; set; }
    public TimeSpan? Timeout { get; set; }

    public HttpRequestMessage GetHttpRequestMessage()
    {
        var requestMessage = new HttpRequestMessage(Method, ServerUrl);

        // Only POST requests get a body, with Data serialized to UTF-8 JSON; for every other
        // method Data is ignored.
        if (Method == HttpMethod.Post)
        {
            var data = JsonConvert.SerializeObject(Data);
            requestMessage.Content = new StringContent(data, Encoding.UTF8, "application/json");
        }

        return requestMessage;
    }
}
