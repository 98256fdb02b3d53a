/*
 * Handles the guest info button. It asks the cashier for a client identifier, fetches the guest's
 * data through the mediator and shows it. It then offers to create or update the matching front
 * client. The mediator task is awaited by blocking while a progress message is shown. Failures are
 * unwrapped from AggregateException, a cancellation is only logged, and any other error is shown
 * in a popup.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Services.Client;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.UI;
using FensaRix.Infrastructure.UI.Inputs;
using FensaRix.Resources;
using System;
using System.Collections.Generic;
using System.Text;
using static FensaRix.Domain.Services.Client.ClientInfoAdapter;

namespace FensaRix.Infrastructure.FrontButtons
{
    public class GuestInfoButton
    {
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly IClientService _clientService;
        private readonly ILogger _logger;

        public GuestInfoButton(IFensaRixMediator fensaRixMediator, IClientService clientService)
        {
            _fensaRixMediator = fensaRixMediator;
            _clientService = clientService;
            _logger = LogHost.GetLogger<GuestInfoButton>();
        }

        public static string Caption => $"{PluginInfo.Name}: {Translate.GuestInfo}";

        /// <summary>
        /// The front passes the view manager and the receipt printer together as one tuple.
        /// </summary>
        public void OnClick((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) callBack)
        {
            OnClick(callBack.Item1, callBack.Item2);
        }

        private void OnClick(Resto.Front.Api.UI.IViewManager viewManager, Resto.Front.Api.IReceiptPrinter receiptPrinter)
        {
            try
            {
                _logger.LogInformation("GuestInfoButton clicked");

                var viewManagerController = new ViewManagerController(viewManager);
                var clientInput = viewManagerController.ShowClientInputDialog();

                viewManagerController.Manager.ChangeProgressBarMessage(Translate.WillRecieveTheGuestData);
                // .Result wraps any mediator failure in an AggregateException, which is why the
                // catch unwraps its inner exception. The order argument is Guid.Empty.
                var guestInfo = _fensaRixMediator.GetGuestInfo(clientInput.ToGuestInfoRequest(), Guid.Empty).Result;
                _logger.LogInformation($"GuestInfo: {guestInfo.Fio}, BonusBalance='{guestInfo.BonusBalance}', CardNumber='{guestInfo.CardNumber}', Phone='{guestInfo.Phone}', Birthday='{guestInfo.Birthday}'");

                IClientInfo clientInfo = guestInfo.Convert();

                // A null result means no front client matched, which changes the single offered
                // button from update to create.
                var persistentClient = _clientService.TryFindBrdClient(clientInfo);

                var buttons = new List<string>
                    {
                        (persistentClient == null ? Translate.CreateGuest : Translate.UpdateGuest) ?? "",
                    };

                // ShowChooserPopup returns the index of the chosen button, or a negative value
                // when dismissed. With only one button, any index from zero up means it was
                // pressed.
                if (viewManagerController.Manager.ShowChooserPopup(CreateMessage(guestInfo), buttons) >= 0)
                {
                    _logger.LogInformation("Update button clicked");
                    _clientService.CreateOrUpdatePluginClient(clientInfo);
                }
            }
            catch (Exception e)
            {
                // Only the first inner exception is kept; any others in the aggregate are dropped.
                if (e is AggregateException aggregateException && e.InnerException != null)
                    e = aggregateException.InnerException;

                // A cancellation thrown during the dialogs ends the click with a log entry only,
                // with no popup.
                if (e is Resto.Front.Api.Exceptions.PaymentActionCancelledException)
                {
                    _logger.LogInformation("The operation was canceled by user");
                    return;
                }

                _logger.LogError(e, "An error occurred");
                // The cashier sees the exception's own message; the translated fallback is used
                // only when Message is null.
                viewManager.ShowOkPopup(PluginInfo.Name, e.Message ?? Translate.CouldNotFindGuest);
            }
        }

        private static string CreateMessage(GuestInfo guestInfo)
        {
            var builder = new StringBuilder();

            builder.AppendLine(string.Format(Translate.FullName, guestInfo.Fio));

            // Birthday is optional. Its line is left out when the value is null, and otherwise
            // only the date part is printed, in the current culture's short date format.
            if (guestInfo.Birthday != null)
                builder.AppendLine(string.Format(Translate.Birthday, guestInfo.Birthday.Value.Date.ToShortDateString()));

            builder.AppendLine(string.Format(Translate.BonusBalance, guestInfo.BonusBalance));
            builder.AppendLine(string.Format(Translate.DepositBalance, guestInfo.DepositBalance));
            builder.AppendLine(string.Format(Translate.LoyaltyLevel, guestInfo.LoyaltyLevel));

            return builder.ToString();
        }
    }
}
