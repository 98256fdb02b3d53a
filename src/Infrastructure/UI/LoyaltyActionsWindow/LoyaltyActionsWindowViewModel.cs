/*
 * Turns a list of loyalty actions into labelled buttons whose commands report the chosen action
 * back through the callback, keeping list order and repeating any duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FensaRix.Resources;

namespace FensaRix.Infrastructure.UI.LoyaltyActionsWindow;

public sealed class LoyaltyActionsWindowViewModel
{
	public string Title { get; } = Translate.GuestInfo;

	public string Message { get; }

	public List<ActionButtonViewModel> Actions { get; }

	/// <summary>
	/// Labels are read from resources when each instance is created; an action missing from this
	/// map throws KeyNotFoundException in the constructor.
	/// </summary>
	private readonly Dictionary<LoyaltyWindowAction, string> _actionTexts = new Dictionary<LoyaltyWindowAction, string>
	{
		{
			LoyaltyWindowAction.Save,
			Translate.Save
		},
		{
			LoyaltyWindowAction.ApplyDiscount,
			Translate.ApplyDiscount
		},
		{
			LoyaltyWindowAction.ApplyBonuses,
			Translate.ApplyBonuses
		},
		{
			LoyaltyWindowAction.ApplyDiscountAndBonuses,
			Translate.ApplyDiscountAndBonuses
		},
		{
			LoyaltyWindowAction.RemoveGuest,
			Translate.RemoveGuest
		},
		{
			LoyaltyWindowAction.ChangeGuest,
			Translate.ChangeGuest
		}
	};

	public LoyaltyActionsWindowViewModel(string message, List<LoyaltyWindowAction> actions, Action<LoyaltyWindowAction> onActionSelected)
	{
		Message = message;
		Actions = (from action in actions
			select new ActionButtonViewModel(_actionTexts[action], new RelayCommand(delegate
			{
				// Each lambda captures its own action, so every button reports the one it was
				// built for.
				onActionSelected(action);
			}, null))).ToList();
	}
}
