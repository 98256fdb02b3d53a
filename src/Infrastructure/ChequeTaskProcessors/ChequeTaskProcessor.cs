/*
 * Hooks into the front's cheque processing; only BeforeDoCheckAction has behaviour, and every
 * other hook is empty. When a refund cheque runs while the closed-order screen is current, it
 * logs, records the order in StorningFiscalOrders and synchronously asks the mediator to return
 * it. A loyalty response error whose message contains "Transaction not found" is swallowed when
 * the refund may not be sent, letting the cheque continue. Other loyalty response errors are
 * rethrown as InvalidOperationException with the same message. Any other exception becomes
 * InvalidOperationException with a translated generic message. Every non-throwing path returns
 * null.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.FrontNotifications;
using FensaRix.Infrastructure.Logging;
using RefundCanBeSentRepository = FensaRix.Infrastructure.Repositories.RefundCanBeSentRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Terminal;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace FensaRix.Infrastructure.ChequeTaskProcessors
{
    /// <summary>
    /// Processor to process the receipt logic of iiko 
    /// </summary>
    [Singletone]
    public class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor, IDisposable
    {
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public ChequeTaskProcessor(IFensaRixMediator fensaRixMediator, IOperationService operations)
        {
            _fensaRixMediator = fensaRixMediator;
            _operationService = operations;
            _logger = LogHost.GetLogger<ChequeTaskProcessor>();
            // Created once here and shared by all calls on this singleton.
            StorningFiscalOrders = new ConcurrentDictionary<Guid, IOrder>();
        }

        /// <summary>
        /// Keyed by order id. TryAdd keeps the first entry when the same order is refunded again.
        /// Nothing here ever removes entries.
        /// </summary>
        public ConcurrentDictionary<Guid, IOrder> StorningFiscalOrders { get; }

        #region Common Methods (Before ...)

        /// <summary>
        /// This and the other hook methods below, apart from BeforeDoCheckAction, do nothing.
        /// </summary>
        public void BeforePayIn(
            ICashRegisterInfo device,
            decimal sumToPayIn,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        public void BeforePayOut(
            ICashRegisterInfo device,
            decimal availableSum,
            ref decimal sumToPayOut,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        public BeforeDoCheckActionResult BeforeDoCheckAction(
            ChequeTask chequeTask,
            ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions,
            IViewManager viewManager)
        {
            try
            {
                // Both conditions are required. A sale cheque, or a refund started from any other
                // screen, skips straight to returning null.
                if (chequeTask.IsRefund && ScreenChangedNotification.CurrentScreen is IClosedOrderScreen)
                {
                    // An exception from this lookup is caught by the general handler below and
                    // reported with the generic message.
                    var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

                    using (_logger.BeginScope(order.GetScopeName()))
                    {
                        _logger.LogInformation("Order refund is calling");
                    }

                    // Recorded before the return call, so the entry remains even if that call
                    // fails.
                    StorningFiscalOrders.TryAdd(order.Id, order);
                    
                    // Blocks the device thread until the mediator finishes.
                    // GetAwaiter().GetResult() rethrows the task's exception unwrapped, which lets
                    // the typed catch below match it.
                    _fensaRixMediator.ReturnOrder(order).GetAwaiter().GetResult();
                }
            }
            catch (FensaRixResponseException exception)
            {
                // Re-reads the order by id through the operation service and asks the repository
                // whether a refund may still be sent for it.
                var refundCanBeSent = RefundCanBeSentRepository
                    .RefundCanBeSent.GetValueFor(_operationService.GetOrderById(chequeTask.OrderId), _operationService);
                
                // Example: with message "Transaction not found" and refundCanBeSent false, the
                // method returns null and the cheque proceeds. With the same message and true, the
                // error is logged and rethrown. Contains is a case-sensitive match.
                if (exception.Message.Contains("Transaction not found") && !refundCanBeSent)
                {
                    return null;
                }

                using (_logger.BeginScope(chequeTask.OrderId.ToString()))
                {
                    _logger.LogError(exception, "Refund order error");
                }
                
                // Only the message is carried over; the original exception is not attached as an
                // inner exception.
                throw new InvalidOperationException(exception.Message);
            }
            catch (Exception exception)
            {
                using (_logger.BeginScope(chequeTask.OrderId.ToString()))
                {
                    _logger.LogError(exception, "Refund order unknown error");
                }

                // The cashier sees the translated generic text rather than the exception's own
                // message.
                throw new InvalidOperationException(Translate.ErrorLoyaltySystem);
            }

            return null;
        }

        #endregion

        #region Common Methods (Z and X reports)

        public void BeforeZReport(
            ICashRegisterInfo device,
            decimal cashRest,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforeXReport(
            ICashRegisterInfo device,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        #endregion

        #region Common Methods (After ...)

        public void AfterDoCheckAction(
            ChequeTask chequeTask,
            PostResult result,
            ICashRegisterInfo device,
            IViewManager viewManager)
        {
        }

        public void AfterZReport(
            ICashRegisterInfo device,
            PostResult result,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        public void AfterXReport(
            ICashRegisterInfo device,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterPayIn(
            ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterPayOut(
            ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public bool IsPrimary => false;

        #endregion
        
        public void Dispose()
        {
            // no resources to release
        }
    }
}
