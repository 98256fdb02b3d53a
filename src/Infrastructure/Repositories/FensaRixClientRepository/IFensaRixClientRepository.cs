/*
 * Gets a plugin client by a Guid client id and an order id.
 */
using System;
using System.Threading.Tasks;
using FensaRix.Domain.Entities.Client;

namespace FensaRix.Infrastructure.Repositories.FensaRixClientRepository
{
    public interface IFensaRixClientRepository
    {
        Task<IPluginClient> Get(Guid clientId, Guid orderId);
    }
}
