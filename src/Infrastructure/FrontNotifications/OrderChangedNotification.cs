/*
 * Records a local transaction when an order becomes closed. A closed order that is not in the cash
 * cheque cache is only logged. A closed order that is in the cache is loaded from the order cache,
 * its client is blocked for transactions if needed, and a Transaction built from it is added to
 * the repository. If the client cannot be found or its card is inactive, an anonymous transaction
 * is saved instead, holding only the order id, close time and number from the operation service.
 * Any other error is logged under the order id scope.
 */
using FensaRix.Application.Api.Exceptions;
using FensaRix.Application.Api.Exceptions.BusinessExceptions;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.Orders.CashCheque;
using FensaRix.Domain.Services.TransactionLocker;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.TransactionsRepository;
using FensaRix.Infrastructure.Services.Attributes;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using IOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class OrderChangedNotification : FrontNotification
{
    private readonly IOrderCacheService _orderCache;
    private readonly ITransactionLockerService _lockerService;
    private readonly ITransactionsRepository _transactionsRepository;
    private readonly IOperationService _operationService;
    private readonly ICashChequeCacheService _cashChequeCacheService;

    public OrderChangedNotification(
        INotificationService notificationService,
        IOrderCacheService orderCache,
        ITransactionLockerService lockerService,
        ITransactionsRepository transactionsRepository,
        IOperationService operationService,
        ICashChequeCacheService cashChequeCacheService)
        : base(notificationService)
    {
        _orderCache = orderCache;
        _lockerService = lockerService;
        _transactionsRepository = transactionsRepository;
        _operationService = operationService;
        _cashChequeCacheService = cashChequeCacheService;
    }
    
    public override ILogger Logger { get; } = LogHost.GetLogger<OrderChangedNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.OrderChanged.SafeSubscribe(args =>
        {
            Handle(args.Entity);
        });
    }

    /// <summary>
    /// Обработчик события измения заказа
    /// </summary>
    /// <param name="order">Измененный заказ</param>
    public void Handle(IOrder order)
    {
        try
        {
            // IsClosedOrder is evaluated separately for both branches, so at most one of the two
            // branches runs for a given order.
            if (IsClosedOrder(order) &&
                !_cashChequeCacheService.ContainsOrder(order.Id))
            {
                using (Logger.BeginScope(order.Id.ToString()))
                {
                    Logger.LogInformation(
                        "Order is closed but not found in cash cheque cache. It's ok in some cases. " +
                        "Please check that order was (or will be) closed on FensaRix server");
                }
            }

            if (IsClosedOrder(order) &&
                _cashChequeCacheService.ContainsOrder(order.Id))
            {
                using (Logger.BeginScope(order.Id.ToString()))
                {
                    Logger.LogInformation(
                        "Order is closed and found in cash cheque cache. Handling transaction");
                }

                var pluginOrder = _orderCache.GetOrCreate(order.Id);
                HandleOrder(pluginOrder);
            }
        }
        catch (Exception exception) when (exception is FensaRixClientNotFoundException or CheckinInactiveCardProhibitedException)
        {
            // The order is still recorded, but only with id, close time and number, so it is not
            // lost from the transactions list.
            AddAnonymousTransaction(order.Id);
        }
        catch (Exception exception)
        {
            using (Logger.BeginScope(order.Id.ToString()))
            {
                LogError(exception);
            }
        }
    }

    private static bool IsClosedOrder(Resto.Front.Api.Data.Orders.IOrder order)
    {
        if (order is Resto.Front.Api.Data.Orders.IDeliveryOrder deliveryOrder)
        {
            // A delivery counts as closed only when both the order status and the delivery status
            // are Closed; an order closed with a delivery still open is ignored.
            return deliveryOrder is
                {
                    Status: Resto.Front.Api.Data.Orders.OrderStatus.Closed,
                    DeliveryStatus: Resto.Front.Api.Data.Brd.DeliveryStatus.Closed
                };
        }

        return order.Status == Resto.Front.Api.Data.Orders.OrderStatus.Closed;
    }

    /// <summary>
    /// Обработка заказа, найденного в кэше заказов.
    /// </summary>
    /// <param name="pluginOrder">Заказ, найденный в кэше заказов</param>
    private void HandleOrder(IPluginOrder pluginOrder)
    {
        using (Logger.BeginScope(pluginOrder.GetScopeName()))
        {
            // The client block is applied before the transaction is stored.
            BlockClientIfNeed(pluginOrder);
            AddNewTransaction(pluginOrder);
        }
    }

    public void BlockClientIfNeed(IPluginOrder pluginOrder)
    {
        var client = pluginOrder.Client;
        // Blocking happens only for a client with a non-default FensaRix id that is not already
        // blocked.
        if (client is not null && client.FensaRixId != default
            && !_lockerService.CheckClientBlock(pluginOrder.Client.FensaRixId))
        {
            _lockerService.BlockClientForTransactions(pluginOrder.Client, pluginOrder.GetFrontOrder());
            return;
        }

        // This is also reached for a client that is already blocked or has no FensaRix id, so the
        // message is written whenever the order has no gift card.
        if(pluginOrder.GiftCard is null)
            Logger.LogInformation("Order anonymous");
    }

    public void AddNewTransaction(IPluginOrder pluginOrder)
    {
        var transaction = new Transaction(pluginOrder);
        // The repository add is awaited synchronously inside the event handler.
        _transactionsRepository.Add(transaction).GetAwaiter().GetResult();
    }

    private void AddAnonymousTransaction(Guid orderId)
    {
        // Close time and number come from the front's current order, not from the order cache.
        var order = _operationService.GetOrderById(orderId);
        _transactionsRepository.Add(new Transaction
        {
            Order = new Order(orderId)
            {
                CloseTime = order.CloseTime,
                Number = order.Number,
            }
        }).GetAwaiter().GetResult();
    }
}
