using Resto.Front.Api.Data.Payments;

namespace FensaRix.Domain.Entities.PaymentItems;

/// <summary>
/// Информация о платежной транзакции
/// </summary>
public class DepositPaymentItem : PaymentItem
{
    /// <summary>
    /// Информация о платежной транзакции
    /// </summary>
    /// <param name="sum">Сумма</param>
    /// <param name="paymentType">Тип транзакции</param>
    public DepositPaymentItem(decimal sum, IPaymentType paymentType) : base(sum, paymentType)
    {
    }

    /// <summary>
    /// Информация о платежной транзакции
    /// </summary>
    /// <param name="sum">Сумма</param>
    /// <param name="paymentType">Тип транзакции</param>
    public DepositPaymentItem(decimal sum, PaymentType paymentType) : base(sum, paymentType)
    {
    }
    
    /// <summary>
    /// Задать сумму для списания бонусов/депозита в запрос
    /// </summary>
    /// <param name="request">Запрос CloseTransactionRequest</param>
    /// <param name="discountResponse">Ответ бэка DiscountResult</param>
    public override void SetWriteOffSumForRequest(CloseTransactionRequest request, DiscountResult discountResponse)
    {
        // The whole payment sum is written off from the deposit. Unlike the bonus item,
        // discountResponse is ignored, so no discount is subtracted and no rounding is applied.
        request.DepositWriteOff = Sum;
    }
}
