/*
 * Contract that looks up an IClient from guest data or a phone, creates or updates an
 * IPluginClient and a discount card, and writes guest data onto an IClient.
 */
using FensaRix.Domain.Entities.Client;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Services.Client;

public interface IClientService
{
    void CreateOrUpdatePluginClient(IClientInfo clientInfo);
    IClient TryFindBrdClient(IClientInfo clientInfo);
    IClient FindClientByPhone(string clientPhone);
    IPluginClient CreatePluginClient(IClientInfo clientInfo);
    void CreateOrUpdateDiscountCardIfNeeded(IClientInfo clientInfo, string oldCardNumber = null);
    void UpdateGuestInfo(IClient brdClient, IClientInfo clientInfo);
}
