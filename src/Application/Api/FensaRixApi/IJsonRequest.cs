/*
 * Contract that sends a Request and returns the answer as type T, and also supplies a scoped
 * logger.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities;

namespace FensaRix.Application.Api.FensaRixApi
{
    public interface IJsonRequest
    {
        ILogger GetScopedLogger();
        Task<T> SendRequest<T>(Request request);
    }
}
