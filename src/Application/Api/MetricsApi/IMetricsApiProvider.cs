/*
 * Contract for sending a FensaRix billing record to the metrics API.
 */
using System.Threading.Tasks;
using FensaRix.Domain.Entities.Metrics;

namespace FensaRix.Application.Api.MetricsApi;

public interface IMetricsApiProvider
{
    Task SendMetrics(FensaRixBilling fensaRixBilling);
}
