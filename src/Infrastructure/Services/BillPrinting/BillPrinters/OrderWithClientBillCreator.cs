/*
 * Prints the loyalty bill for an order that has a client attached. Cheque data is fetched once
 * from IChequeDataService when the object is built. CreateBillCheque then chains BillPrintingUtil
 * builders in a fixed order and stamps the bill with the current time.
 */
using System;
using System.Collections.Generic;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure.Services.BillPrinting.ChequeData;
using FensaRix.Infrastructure.Services.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Framework.Common.Print.Tags.Xml;
using Cell = Resto.Framework.Common.Print.Tags.Xml.Cell;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public class OrderWithClientBillCreator : IBillCreator
    {
        private readonly IOrder _order;
        /// <summary>
        /// Taken from configuration. Here it only decides whether per-organization sums are
        /// printed.
        /// </summary>
        private readonly List<Organization> _organizations;
        private readonly ChequeData.ChequeData _chequeData;
        private readonly ILogger<OrderWithClientBillCreator> _logger;

        public OrderWithClientBillCreator(
            IChequeDataService chequeDataService,
            IOrder order,
            IPluginClient client,
            IOperationService operationService,
            List<Organization> organizations)
        {
            _order = order;
            _organizations = organizations;
            // Computed once at construction, so every CreateBillCheque call on this instance
            // prints the same snapshot of totals and bonuses.
            _chequeData = chequeDataService.GetChequeData(_order, client, operationService);
            _logger = LogHost.GetLogger<OrderWithClientBillCreator>();
        }

        public BillCheque CreateBillCheque()
        {
            // The scope ends right after the log message, so only that message carries the order
            // id as its scope.
            using (_logger.BeginScope(_order.Id.ToString()))
            {
                _logger.LogInformation("Printing bill for order with client");
            }
            // Row order is header, greeting, discount, per-organization sums, total, bonuses, then
            // the loyalty message. Discount, sums and bonuses each drop out on their own
            // conditions. Passing DateTime.Now adds the "loyalty is actual on" time row to
            // AfterHeader.
            return BillPrintingUtil.CreateCheque(new List<Cell>()
                    .AddItems(BillPrintingUtil.CreateHeaderCell())
                    .AddItems(BillPrintingUtil.CreateGreetingsCell(_chequeData.ClientFullName))
                    .AddItems(BillPrintingUtil.CreateDiscountCells(_chequeData.DiscountSum))
                    .AddItems(BillPrintingUtil.CreateSumToPayCells(_chequeData, _organizations))
                    .AddItems(BillPrintingUtil.CreateTotalToPayment(_chequeData))
                    .AddItems(BillPrintingUtil.CreateBonusesCells(_chequeData))
                    .AddItems(BillPrintingUtil.CreateLoyaltyMessageCells(_chequeData.LoyaltyMessage)),
                DateTime.Now);
        }
    }
}
