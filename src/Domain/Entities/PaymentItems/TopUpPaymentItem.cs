/*
 * Payment item for a deposit top-up. Having one among an order's payment items marks that order as
 * topping up a deposit, and it adds nothing to a close-transaction write-off request.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace FensaRix.Domain.Entities.PaymentItems;

public class TopUpPaymentItem : PaymentItem
{
    public TopUpPaymentItem(decimal sum, IPaymentType paymentType) : base(sum, paymentType)
    {
    }

    public TopUpPaymentItem(decimal sum, PaymentType paymentType) : base(sum, paymentType)
    {
    }
        
    public override void SetWriteOffSumForRequest(CloseTransactionRequest request, DiscountResult discountResponse)
    {

    }
}
