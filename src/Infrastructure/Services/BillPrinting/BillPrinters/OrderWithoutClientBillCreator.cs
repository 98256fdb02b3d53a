/*
 * Prints the bill for an order with no client. The order-only overload of GetChequeData is called
 * once at construction. The bill holds the header and, when organizations are configured, the
 * per-organization sums and the total. No greeting, discount, bonus or loyalty rows are added, and
 * no time row appears because CreateCheque is called without a time.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.BillPrinting.ChequeData;
using FensaRix.Infrastructure.Services.Extensions;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Framework.Common.Print.Tags.Xml;
using Cell = Resto.Framework.Common.Print.Tags.Xml.Cell;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public class OrderWithoutClientBillCreator : IBillCreator
    {
        private readonly IOrder _order;
        private readonly List<Organization> _organizations;
        private readonly ChequeData.ChequeData _chequeData;
        private readonly ILogger<OrderWithoutClientBillCreator> _logger;

        public OrderWithoutClientBillCreator(
            IChequeDataService chequeDataService,
            IOrder order,
            List<Organization> organizations)
        {
            _order = order;
            _organizations = organizations;
            // Only the order is passed, since there is no client or operation service to draw
            // loyalty data from.
            _chequeData = chequeDataService.GetChequeData(_order);
            _logger = LogHost.GetLogger<OrderWithoutClientBillCreator>();
        }

        public BillCheque CreateBillCheque()
        {
            using (_logger.BeginScope(_order.Id.ToString()))
            {
                _logger.LogInformation("Printing bill for order without client");
            }
            List<Cell> cells = new List<Cell>()
                .AddItems(BillPrintingUtil.CreateHeaderCell())
                .AddItems(BillPrintingUtil.CreateSumToPayCells(_chequeData, _organizations));
            // With an empty organization list, the bill is just the header cell, because the sums
            // section is also empty in that case.
            if (_organizations.Any())
            {
                cells.AddItems(BillPrintingUtil.CreateTotalToPayment(_chequeData));
            }

            // No chequeTime is given, so AfterHeader is left unset.
            return BillPrintingUtil.CreateCheque(cells);
        }
    }
}
