/*
 * Runs a background loop that asks the mediator for new clients and then waits the configured
 * number of minutes between passes. GetNewClientsRepeat starts the loop and returns at once.
 * StopGetNewClients cancels it and waits for it to finish, so it needs the fields set by a prior
 * start. Both methods share the cancellation source and the task field.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Domain.Services.NewClients;

[Singletone(typeof(INewClientsService))]
public class NewClientsService : INewClientsService
{
    private readonly IFensaRixMediator _fensaRixMediator;
    private readonly IOptionsMonitor<Configuration> _configMonitor;
    private readonly ILogger<NewClientsService> _logger;

    /// <summary>
    /// Created on each start and disposed by StopGetNewClients.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private Task _getNewClientsTask;

    public NewClientsService(IFensaRixMediator fensaRixMediator, IOptionsMonitor<Configuration> configMonitor)
    {
        _fensaRixMediator = fensaRixMediator;
        _configMonitor = configMonitor;
        _logger = LogHost.GetLogger<NewClientsService>();
    }
    
    /// <summary>
    /// Periodically imports new clients until stopped or until the import interval is disabled
    /// </summary>
    /// <param name="stoppingToken"></param>
    public Task GetNewClientsRepeat(CancellationToken stoppingToken)
    {
        // Linked to the host's token, so either host shutdown or StopGetNewClients cancels the
        // loop.
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        
        _getNewClientsTask = Task.Run(async () =>
        {
            _logger.LogInformation("Started GetNewClients (common)");
            // ReSharper disable once InfiniteLoopStatement
            while (true)
            {
                try
                {
                    // The interval is re-read on every pass, so a change applies to the next wait.
                    // A value below 1 ends the loop and the task completes normally.
                    if (_configMonitor.CurrentValue.ClientsImportIntervalInMinutes < 1)
                        break;
                    
                    // Any failure here, cancellation included, is logged as a warning and the loop
                    // still goes on to the delay.
                    await _fensaRixMediator.GetNewClients(_cancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.LogWarning("Skip 'GetNewClients' sync cause of: " + e.Message);
                }

                // Example: an interval of 5 waits five minutes. On cancellation the delay throws
                // outside the try, which ends the task as canceled.
                await Task.Delay(TimeSpan.FromMinutes(_configMonitor.CurrentValue.ClientsImportIntervalInMinutes), _cancellationTokenSource.Token);
            }
        }, _cancellationTokenSource.Token);

        // The work runs on the thread pool, so the caller is not blocked.
        return Task.CompletedTask;
    }

    public async Task StopGetNewClients()
    {
        _logger.LogInformation("Cancelling GetNewClients Task");
        _cancellationTokenSource.Cancel();
        try
        {
            // Rethrows how the loop ended: a cancellation is caught and logged, while an end by
            // the interval check raises nothing.
            await _getNewClientsTask;
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("GetNewClients stopped");
        }
        finally
        {
            _cancellationTokenSource.Dispose();
        }
    }
}
