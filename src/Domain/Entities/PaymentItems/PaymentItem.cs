/*
 * Base for plugin payment items. Each item pairs a sum with the plugin's own PaymentType, and
 * subclasses turn it into a write-off amount on a close-transaction request.
 */
using System;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace FensaRix.Domain.Entities.PaymentItems;

public abstract class PaymentItem
{
    public PaymentType PaymentType { get; }
    public decimal Sum { get; set; }

    protected PaymentItem(decimal sum, IPaymentType paymentType)
    {
        if (paymentType == null)
        {
            throw new ArgumentNullException(nameof(paymentType), "can't be null");
        }
            
        // Only the id and name are copied; PaymentType throws on an empty id or a null name.
        PaymentType = new PaymentType(paymentType.Id, paymentType.Name);
        Sum = sum;
    }

    protected PaymentItem(decimal sum, PaymentType paymentType)
    {
        PaymentType = paymentType;
        Sum = sum;
    }

    public void Update(IPaymentItem paymentItem)
    {
        Sum = paymentItem.Sum;
    }

    public bool CheckExistsOnFrontOrder(IOrder order, out IPaymentItem paymentItem)
    {
        // Matches by payment type id alone; when the order has several payments of that type, the
        // first one is used.
        paymentItem = order.Payments.FirstOrDefault(x => x.Type.Id == PaymentType.Id);
        return paymentItem != null;
    }

    public abstract void SetWriteOffSumForRequest(CloseTransactionRequest request, DiscountResult discountResponse);
}
