/*
 * Chooses which IBillCreator prints a bill for a plugin order. Checks run in a fixed order:
 * delivery orders first, then orders with a recorded error, then orders with or without a client.
 * Each call reads the current configuration, so changes to the organization list apply to the next
 * bill.
 */
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Repositories.ErrorRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.BillPrinting.ChequeData;
using Microsoft.Extensions.Options;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    /// <summary>
    /// Carries the Transient marker with no service type, so ServiceType is null.
    /// </summary>
    [Transient]
    public class PrinterFactory
    {
        private readonly ErrorRepository _errorRepository;
        private readonly IChequeDataService _chequeDataService;
        private readonly IOptionsMonitor<Configuration> _configuration;

        public PrinterFactory(
            ErrorRepository errorRepository,
            IChequeDataService chequeDataService,
            IOptionsMonitor<Configuration> configuration)
        {
            _errorRepository = errorRepository;
            _chequeDataService = chequeDataService;
            _configuration = configuration;
        }

        public IBillCreator Create(IPluginOrder pluginOrder, IOperationService operationService)
        {
            // A delivery order gets an empty cheque even when an error is stored for it, because
            // this check comes first.
            if (pluginOrder.GetFrontOrder() is IDeliveryOrder)
            {
                return new DeliveryOrderBillCreator();
            }

            // Errors are looked up by the front order's id. A hit replaces all loyalty content
            // with the error bill.
            if (_errorRepository.TryGetError(pluginOrder.GetFrontOrder().Id, operationService, out string errorText))
            {
                return new ErrorBillCreator(errorText);
            }

            if (pluginOrder.Client == null)
            {
                // A null Client is the only thing that separates the two regular creators.
                return new OrderWithoutClientBillCreator(_chequeDataService, pluginOrder.GetFrontOrder(), _configuration.CurrentValue.Organizations);
            }
            return new OrderWithClientBillCreator(_chequeDataService, pluginOrder.GetFrontOrder(), pluginOrder.Client, operationService, _configuration.CurrentValue.Organizations);
        }
    }
}
