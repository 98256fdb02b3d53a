/*
 * Wraps IOperationService calls that read or change order external data, discounts and payment
 * items. Each change runs with credentials obtained by authenticating Constants.GodPin, and the
 * credentials are fetched anew on every call. Two of the methods reload the order by id before
 * changing it.
 */
using System;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace FensaRix.Infrastructure.Extensions;

public static class OperationExtensions
{
    public static void DeleteExternalData(
        this IOperationService operationService,
        string key,
        IOrder order)
    {
        operationService.DeleteOrderExternalData(key, order, operationService.GodCredentials());
    }

    public static void AddExternalData(
        this IOperationService operationService,
        string key,
        string value,
        Guid orderId)
    {
        // When Program.IsMain is false, this blocks the calling thread for 300 ms before the order
        // is read.
        if (!Program.IsMain)
            Task.Delay(300).GetAwaiter().GetResult();

        // Only the id is passed in, so the order is fetched here and the data goes onto its
        // current state.
        var order = operationService.GetOrderById(orderId);
        operationService.AddOrderExternalData(key, value, true, order, operationService.GodCredentials());
    }

    public static string? GetExternalData(this IOperationService operationService, IOrder order, string key)
    {
        return operationService.TryGetOrderExternalDataByKey(order, key);
    }

    public static void DeleteOrderDiscount(
        this IOperationService operationService,
        IDiscountItem discount,
        IOrder order)
    {
        operationService.DeleteDiscount(discount, order, operationService.GodCredentials());
    }

    public static void DeletePaymentItem(
        this IOperationService operationService,
        IPaymentItem paymentItem,
        IOrder order)
    {
        // Replaces the caller's order instance with a fresh one fetched by id before the deletion.
        order = operationService.GetOrderById(order.Id);

        operationService.DeletePaymentItem(paymentItem, order, operationService.GodCredentials());
    }

    public static ICredentials GodCredentials(this IOperationService operationService)
    {
        return operationService.AuthenticateByPin(Constants.GodPin);
    }
}
