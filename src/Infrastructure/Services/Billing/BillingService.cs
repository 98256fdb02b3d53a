/*
 * Sends a billing record to the metrics API whenever Track is called with a trigger. The record is
 * built from the host restaurant, terminal group and terminal of the running front. Sending is
 * retried with a fixed delay, and any send failure is swallowed, so callers never see errors from
 * the metrics call.
 */
using System;
using System.Threading.Tasks;
using Polly;
using FensaRix.Application.Api.MetricsApi;
using FensaRix.Domain.Entities.Metrics;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Services.Billing
{
    [Singletone(typeof(IBillingService))]
    public class BillingService : IBillingService
    {
        private readonly IMetricsApiProvider _metricsApiProvider;

        public BillingService(IMetricsApiProvider metricsApiProvider)
        {
            _metricsApiProvider = metricsApiProvider;
        }

        public async Task Track(BillingTrackTrigger billingTrackTrigger)
        {
            // The record is built before the retry block, so a failure while reading host data
            // propagates out of Track rather than being swallowed.
            FensaRixBilling fensaRixBilling = CreateFensarixBilling(billingTrackTrigger);
            await TrackByMetricsService(fensaRixBilling).ConfigureAwait(false);
        }

        private async Task TrackByMetricsService(FensaRixBilling fensaRixBilling)
        {
            // Every exception from sending, including the last failure after all retries, is
            // caught and discarded.
            try
            {
                // Three retries after the first attempt allow up to four SendMetrics calls, with 3
                // seconds between them, which is at most about 9 seconds of waiting.
                int retryCount = 3;
                await Policy.Handle<Exception>()
                    .WaitAndRetryAsync(retryCount, _ => TimeSpan.FromSeconds(3))
                    .ExecuteAsync(async () =>
                    {
                        await _metricsApiProvider.SendMetrics(fensaRixBilling).ConfigureAwait(false);
                    }).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        private FensaRixBilling CreateFensarixBilling(BillingTrackTrigger billingTrackTrigger)
        {
            string restaurantName = PluginContext.Operations.GetHostRestaurant().Name;
            // LocalTimestamp uses local time, not UTC.
            return new FensaRixBilling
            {
                LocalTimestamp = DateTime.Now,
                CompanyName = PluginContext.Operations.GetHostRestaurant().CompanyName,
                DepartmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                RestaurantName = restaurantName,
                TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id,
                TerminalGroupName = PluginContext.Operations.GetHostTerminalsGroup().Name,
                TrackTrigger = billingTrackTrigger.GetDescription(),
                TerminalId = PluginContext.Operations.GetHostTerminal().Id,
                TerminalName = PluginContext.Operations.GetHostTerminal().Name,
            };
        }
    }
}
