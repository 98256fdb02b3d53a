/*
 * Action chosen in the loyalty window; Undefined is the default value, 0.
 */
namespace FensaRix.Infrastructure.UI.LoyaltyActionsWindow;

public enum LoyaltyWindowAction
{
	Undefined,
	Save,
	ApplyDiscount,
	ApplyBonuses,
	ApplyDiscountAndBonuses,
	RemoveGuest,
	ChangeGuest
}
