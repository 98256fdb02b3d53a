/*
 * Sends a Request and returns its answer as type T.
 */
using System.Threading.Tasks;
using FensaRix.Domain.Entities;

namespace FensaRix.Infrastructure.Services.RequestController
{
    public interface IRequestControllerService
    {
        Task<T> SendRequest<T>(Request request);
    }
}
