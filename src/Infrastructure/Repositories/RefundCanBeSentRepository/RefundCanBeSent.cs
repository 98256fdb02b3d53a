/*
 * Stores a per-order true/false flag as external order data under a fixed key. The flag is written
 * by order id and read back from the order object.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using FensaRix.Infrastructure.Extensions;

namespace FensaRix.Infrastructure.Repositories.RefundCanBeSentRepository
{
    public static class RefundCanBeSent
    {
        private const string ExternalDataKey = "fensaRix.refundcanbesent";

        public static bool GetValueFor(IOrder order, IOperationService operations)
        {
            var externalData = operations.GetExternalData(order, ExternalDataKey);

            // bool.Parse throws unless the stored text is a boolean, such as the "True" or "False"
            // that SetValueFor writes.
            return bool.Parse(externalData);
        }

        public static void SetValueFor(Guid orderId, IOperationService operations, bool value)
        {
            operations.AddExternalData(ExternalDataKey, value.ToString(), orderId);
        }
    }
}
