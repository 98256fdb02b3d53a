/*
 * Gets cheque data for a front order, either from the order alone or together with a client and an
 * operation service.
 */
using FensaRix.Domain.Entities.Client;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Services.BillPrinting.ChequeData;

public interface IChequeDataService
{
    ChequeData GetChequeData(IOrder order);
    ChequeData GetChequeData(IOrder order, IPluginClient client, IOperationService operationService);
}
