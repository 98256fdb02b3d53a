/*
 * Adapts the front's IPaymentProcessor callbacks to three abstract steps for a derived processor.
 * CollectData finds or creates the cached PluginOrder, runs ValidateOrder and then GetPaymentData
 * to completion, and turns failures into payment exceptions. OnPaymentAdded later requires that
 * cached order and hands it to the derived OnPaymentAdded; if that fails, it deletes the payment
 * item and shows a popup. The order cache is the state shared between the two calls, and
 * EmergencyCancelPayment also removes the cached payment item for the payment type.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.UI;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.PaymentProcessors
{
    /// <summary>
    /// Derived classes supply the key, the name and the validate, collect and fix-sum steps. The
    /// front-facing callbacks here are shared.
    /// </summary>
    public abstract class PluginPaymentProcessorBase : IPaymentProcessor
    {
        public abstract string PaymentSystemKey { get; }
        public abstract string PaymentSystemName { get; }

        private readonly IOrderCacheService _orderCache;
        protected readonly ILogger Logger;
        protected readonly IFensaRixRepository FensaRixRepository;

        protected abstract void ValidateOrder(IPluginOrder pluginOrder);

        protected abstract Task GetPaymentData(IPluginOrder pluginOrder, IPaymentType paymentType,
            ViewManagerController viewManagerController);

        protected abstract void OnPaymentAdded(IPluginOrder pluginOrder, IPaymentItem paymentItem,
            IOperationService operationService);

        protected PluginPaymentProcessorBase(
            ILogger logger,
            IFensaRixRepository fensaRixRepository,
            IOrderCacheService orderCache)
        {
            _orderCache = orderCache;

            Logger = logger;
            FensaRixRepository = fensaRixRepository;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            using (Logger.BeginScope(order.GetScopeName()))
            {
                try
                {
                    Logger.LogInformation("Processor invoked manually");

                    if (order == null)
                        throw new ArgumentException($"Order with id {orderId} doesn't exist");

                    // Reuses the cached PluginOrder so payment items chosen earlier survive, and
                    // otherwise caches a new one so the later OnPaymentAdded call can find it.
                    if (!_orderCache.TryGetOrder(orderId, out var pluginOrder))
                    {
                        pluginOrder = new PluginOrder(orderId);
                        _orderCache.AddOrUpdate(pluginOrder);
                    }

                    ValidateOrder(pluginOrder);
                    // Blocks until the derived flow finishes, because this callback is
                    // synchronous. Validation runs first, so a failed check stops the flow before
                    // any window opens.
                    GetPaymentData(pluginOrder, PluginContext.Operations.GetPaymentTypeById(paymentTypeId),
                        new ViewManagerController(viewManager)).GetAwaiter().GetResult();
                }
                catch (Exception exception)
                {
                    // Unwraps one level of AggregateException when it has an inner exception, so
                    // the switch sees the real payment exception type.
                    if (exception is AggregateException aggregateException && exception.InnerException != null)
                        exception = aggregateException.InnerException;

                    // Payment failures and user cancellations are logged and rethrown unchanged.
                    // Any other exception is logged and replaced by a PaymentActionFailedException
                    // carrying its message.
                    switch (exception)
                    {
                        case PaymentActionFailedException _:
                            Logger.LogError(exception, "The operation failed");
                            break;
                        case PaymentActionCancelledException _:
                            Logger.LogInformation("The operation was canceled by user");
                            break;
                        default:
                            Logger.LogError(exception, "An error occurred");
                            throw new PaymentActionFailedException(exception.Message);
                    }

                    throw exception;
                }
            }
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Fails only when non-prepay payments already equal ResultSum exactly. Example: ResultSum
        /// 500 with cash 200 and card 300 throws, while 200 and 250 passes.
        /// </summary>
        protected void CheckPaymentSumOverflow(IOrder iikoOrder)
        {
            var sumNotIncludePrepayPayments =
                iikoOrder.Payments.Where(x => x.Type.Kind != PaymentTypeKind.Prepay).Sum(p => p.Sum);
            if (sumNotIncludePrepayPayments == iikoOrder.ResultSum)
            {
                Logger.LogInformation("Payments has already been added to the order for the maximum possible amount");
                throw new PaymentActionFailedException(Translate.PaymentWithMaxAmountAlreadyAdded);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // When Program.IsMain is false, waits one second before the cached order is read.
            if (!Program.IsMain)
            {
                Task.Delay(1000).GetAwaiter().GetResult();
            }

            using (Logger.BeginScope(order.GetScopeName()))
            {
                try
                {
                    // Requires the order cached by CollectData. Without it this throws, and the
                    // handler below deletes the added item.
                    if (!_orderCache.TryGetOrder(order.Id, out var pluginOrder))
                        throw new InvalidOperationException("Order not found in cache.");

                    OnPaymentAdded(pluginOrder, paymentItem, operationService);
                }
                catch (Exception exception)
                {
                    if (exception is AggregateException aggregateException && exception.InnerException != null)
                        exception = aggregateException.InnerException;

                    // Any failure deletes the just-added payment item, shows the cashier a popup,
                    // and rethrows the unwrapped exception.
                    Logger.LogError(exception, "An error occurred");
                    operationService.DeletePaymentItem(paymentItem, order);
                    viewManager.ShowOkPopup(PluginInfo.Name, Translate.FailedToFixPaymentAmount);
                    throw exception;
                }
            }
        }


        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            Logger.LogInformation($"Cancel payment for order sum '{sum}'");
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Removes the cached item for this payment type before the shared return logging. A
            // null orderId is looked up as Guid.Empty.
            if (_orderCache.TryGetOrder(orderId ?? Guid.Empty, out var pluginOrder))
                pluginOrder.PaymentItems.TryRemove(paymentTypeId);
            using (Logger.BeginScope(pluginOrder?.GetScopeName()))
            {
                ReturnPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, viewManager,
                    context);
            }
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            Logger.LogInformation($"Cancel payment for order sum '{sum}'");
        }

        /// <summary>
        /// Reports true for any input.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
