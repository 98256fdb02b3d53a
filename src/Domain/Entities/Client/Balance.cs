/*
 * Holds bonus and deposit wallets and refreshes them either from raw balances or from a discount
 * calculation result.
 */
using FensaRix.Infrastructure.Extensions;

namespace FensaRix.Domain.Entities.Client;

public class Balance
{
    public Wallet Deposit { get; } = new();
    public Wallet Bonus { get; } = new();

    public void SetBalance(decimal bonus, decimal deposit)
    {
        this.Bonus.Sum = bonus;
        this.Deposit.Sum = deposit;
    }

    /// <summary>
    /// Unlike SetBalance, this also sets the limits; only the bonus limit is rounded by config.
    /// </summary>
    public void Update(DiscountResult discountResult)
    {
        Bonus.Sum = discountResult.BonusBalance;
        Deposit.Sum = discountResult.DepositBalance;
        Bonus.Limit = discountResult.MaxBonus.RoundByConfigValue();
        Deposit.Limit = discountResult.MaxDeposit;
    }
}
