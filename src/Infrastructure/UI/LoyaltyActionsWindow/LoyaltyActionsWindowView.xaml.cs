/*
 * Code-behind that loads the XAML and binds it to a view model built from the message, the allowed
 * actions and the selection callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using FensaRix.Infrastructure.Extensions;

namespace FensaRix.Infrastructure.UI.LoyaltyActionsWindow;

public partial class LoyaltyActionsWindowView : UserControl
{
	public LoyaltyActionsWindowView(string message, List<LoyaltyWindowAction> actions, Action<LoyaltyWindowAction> onActionSelected)
	{
		InitializeComponent();
		base.DataContext = new LoyaltyActionsWindowViewModel(message, actions, onActionSelected);
	}
}
