/*
 * Contract for an awaitable connectivity check with no result; the implementation reports failure
 * by throwing.
 */
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.Services.InternetConnection
{
    public interface IInternetConnectionService
    {
        Task CheckInternetConnection();
    }
}
