/*
 * Pairs a button label with the command it runs, for binding in the loyalty actions window.
 */
using System.Windows.Input;
using FensaRix.Resources;

namespace FensaRix.Infrastructure.UI.LoyaltyActionsWindow;

public class ActionButtonViewModel
{
	public string Text { get; set; }

	public ICommand Command { get; set; }

	public ActionButtonViewModel(string text, ICommand command)
	{
		Text = text;
		Command = command;
	}
}
