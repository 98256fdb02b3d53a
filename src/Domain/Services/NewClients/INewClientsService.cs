/*
 * Contract for getting new clients repeatedly under a stopping token, and for stopping that.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FensaRix.Domain.Services.NewClients;

public interface INewClientsService
{
    Task GetNewClientsRepeat(CancellationToken stoppingToken);
    Task StopGetNewClients();
}
