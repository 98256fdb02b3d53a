/*
 * Builds a plugin client for an order. It loads the client record by id through the operation
 * service and wraps it in a PluginClient. It then asks the mediator for that client's guest info
 * for the given order and writes the result back into the wrapper before returning it.
 */
using System;
using System.Threading.Tasks;
using Resto.Front.Api;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Infrastructure.Repositories.FensaRixClientRepository
{
    [Transient(typeof(IFensaRixClientRepository))]
    public class FensaRixClientRepository : IFensaRixClientRepository
    {
        private readonly IOperationService _operationService;
        private readonly IFensaRixMediator _fensaRixMediator;

        public FensaRixClientRepository(IOperationService operationService, IFensaRixMediator fensaRixMediator)
        {
            _operationService = operationService;
            _fensaRixMediator = fensaRixMediator;
        }

        public async Task<IPluginClient> Get(Guid clientId, Guid orderId)
        {
            var brdClient = _operationService.GetClientById(clientId);
            var pluginClient = new PluginClient(brdClient);

            var guestInfo = await _fensaRixMediator.GetGuestInfo(pluginClient, orderId).ConfigureAwait(false);

            // Guest info is applied only after the mediator call returns, so if that call throws,
            // no partly filled client is returned.
            pluginClient.UpdateGuestInfo(guestInfo);

            return pluginClient;
        }
    }
}
