using FensaRix.Infrastructure.Extensions;
using Resto.Front.Api.Data.Payments;

namespace FensaRix.Domain.Entities.PaymentItems;

/// <summary>
/// Информация о платежной транзакции
/// </summary>
public class BonusPaymentItem : PaymentItem
{
    /// <summary>
    /// Информация о платежной транзакции
    /// </summary>
    /// <param name="sum">Сумма</param>
    /// <param name="paymentType">Тип транзакции</param>
    public BonusPaymentItem(decimal sum, IPaymentType paymentType) : base(sum, paymentType)
    {
    }

    /// <summary>
    /// Информация о платежной транзакции
    /// </summary>
    /// <param name="sum">Сумма</param>
    /// <param name="paymentType">Тип транзакции</param>
    public BonusPaymentItem(decimal sum, PaymentType paymentType) : base(sum, paymentType)
    {
    }
    
    /// <summary>
    /// Задать сумму для списания бонусов/депозита в запрос
    /// </summary>
    /// <param name="request">Запрос CloseTransactionRequest</param>
    /// <param name="discountResponse">Ответ бэка DiscountResult</param>
    public override void SetWriteOffSumForRequest(CloseTransactionRequest request, DiscountResult discountResponse)
    {
        // With no discount response the whole payment sum is written off. For example, Sum 500 and
        // SumDiscount 120 give 380.
        request.BonusWriteOff = Sum - (discountResponse?.SumDiscount.RoundByConfigValue() ?? decimal.Zero);

        // This must run after BonusWriteOff is set, because it reads that value and may replace
        // it.
        BalanceGiftsWithRounding(request, discountResponse);
    }
    
    /// <summary>
    /// Округление списания с балансом подарков, которое не будет соответствовать правилам выдачи
    /// </summary>
    /// <param name="request">Запрос CloseTransactionRequest</param>
    /// <param name="discountResponse">Ответ бэка DiscountResult</param>
    private static void BalanceGiftsWithRounding(CloseTransactionRequest request, DiscountResult discountResponse)
    {
        var discountAmount = discountResponse?.MaxBonus ?? decimal.Zero;
        var writeOffAmount = request.BonusWriteOff;

        var subtractionResult = writeOffAmount - discountAmount;

        // A write-off above 0 and up to 1 is dropped to 0. For example, 0.6 becomes 0.
        if (writeOffAmount > 0 && writeOffAmount <= 1)
        {
            request.BonusWriteOff = 0;
        }
        else if (subtractionResult > 0 && subtractionResult <= 1)
        {
            request.BonusWriteOff = discountAmount;
        }
    }
}
