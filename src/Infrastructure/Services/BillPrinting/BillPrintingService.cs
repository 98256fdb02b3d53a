/*
 * Builds a bill cheque for an order. It asks the injected printer factory for a printer made from
 * the order and the operation service, then returns that printer's cheque, keeping no state
 * between calls.
 */
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.BillPrinting.BillPrinters;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;

namespace FensaRix.Infrastructure.Services.BillPrinting
{
    [Transient]
    public class BillPrintingService
    {
        private readonly PrinterFactory _printerFactory;

        public BillPrintingService(PrinterFactory printerFactory)
        {
            _printerFactory = printerFactory;
        }

        public BillCheque PrintBill(IPluginOrder pluginOrder, IOperationService operationService)
        {
            // The factory picks the printer for each call from this order and operation service,
            // so one service instance can serve different orders.
            var printer = _printerFactory.Create(pluginOrder, operationService);
            return printer.CreateBillCheque();
        }
    }
}
