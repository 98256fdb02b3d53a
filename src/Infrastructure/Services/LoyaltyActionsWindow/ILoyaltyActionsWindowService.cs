/*
 * Contract for a blocking prompt that shows a client's loyalty details and returns the one action
 * the operator picks from the offered list.
 */
using FensaRix.Infrastructure.UI.LoyaltyActionsWindow;
using FensaRix.Domain.Entities.Client;
using System.Collections.Generic;

namespace FensaRix.Infrastructure.Services.LoyaltyActionsWindow
{
    public interface ILoyaltyActionsWindowService
    {
        LoyaltyWindowAction ShowLoyaltyActionsWindow(IPluginClient client, List<LoyaltyWindowAction> availableActions);
    }
}
