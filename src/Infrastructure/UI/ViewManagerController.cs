/*
 * Wraps the front-office view manager with the plugin's dialogs: an admin PIN check that throws
 * PaymentActionFailedException on any failure, customer and gift certificate input dialogs whose
 * tabs depend on AllowManualCardEntry, and a popup for choosing how much of a gift card to write
 * off. Configuration is read through the options monitor on each access, so changes apply without
 * rebuilding the controller.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.UI.Inputs;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FensaRix.Infrastructure.UI;

public class ViewManagerController
{
	public readonly IViewManager Manager;

	private static Configuration Configuration => Program.Services.GetRequiredService<IOptionsMonitor<Configuration>>().CurrentValue;

	private static Microsoft.Extensions.Logging.ILogger Logger => LogHost.GetLogger<ViewManagerController>();

	public ViewManagerController(IViewManager viewManager)
	{
		Manager = viewManager;
	}

	/// <summary>
	/// Returns normally only when a PIN was entered and equals the configured admin PIN; every
	/// other outcome throws with a translated message.
	/// </summary>
	public void ShowAdminPinDialogForOrderInBillStatus(IOrder order)
	{
		using (Logger.BeginScope(order.GetScopeName()))
		{
			IInputDialogResult inputDialogResult = Manager.ShowExtendedInputDialog(PluginInfo.Name, Translate.OrderInBillStatusEnterAdminPin, new ExtendedInputDialogSettings
			{
				EnableNumericString = true,
				TabTitleNumericString = Translate.AdminPin
			});
			if (inputDialogResult == null)
			{
				Logger.LogInformation("FensaRix payment not added - pin not inputed.");
				throw new PaymentActionFailedException(Translate.OrderInBillStatusLoyaltyCantApplied);
			}
			// Checked after the dialog, so the operator is asked for a PIN even when none is
			// configured, and an empty configured value is never compared.
			if (string.IsNullOrEmpty(Configuration.AdminPin))
			{
				Logger.LogInformation("Admin PIN Not Set in Plugin config. FensaRix payment not added.");
				throw new PaymentActionFailedException(Translate.AdminPinNotSet);
			}
			// The result is cast to StringInputDialogResult, matching the numeric string tab,
			// which is the only one this dialog enables.
			if (((StringInputDialogResult)inputDialogResult).Result != Configuration.AdminPin)
			{
				Logger.LogInformation("The administrator pin does not match the one specified in the plugin config. FensaRix payment not added - order status bill.");
				throw new PaymentActionFailedException(Translate.PinCodeDoesntMatchWithConfig);
			}
			Logger.LogInformation("Administrator pin used");
		}
	}

	public ClientInput ShowClientInputDialog()
	{
		// With manual entry allowed the operator may also type a card or phone number; otherwise
		// only the card slider and barcode tabs are offered.
		if (Configuration.AllowManualCardEntry)
		{
			IInputDialogResult input = Manager.ShowExtendedInputDialog(PluginInfo.Name, string.Empty, new ExtendedInputDialogSettings
			{
				EnablePhone = true,
				EnableCardSlider = true,
				EnableBarcode = true,
				EnableNumericString = true,
				TabTitleNumericString = Translate.EnterCardNumber,
				TabTitlePhone = Translate.EnterPhoneNumber,
				TabTitleBarcode = Translate.QRCode
			});
			return ClientInputFactory.Create(input);
		}
		return ShowCardSliderAndBarcodeDialog(PluginInfo.Name);
	}

	public ClientInput ShowGiftCertificateInputDialog()
	{
		// Same choice as for a customer, but without a phone tab.
		if (Configuration.AllowManualCardEntry)
		{
			IInputDialogResult input = Manager.ShowExtendedInputDialog(Translate.GiftCertificate, string.Empty, new ExtendedInputDialogSettings
			{
				EnableCardSlider = true,
				EnableBarcode = true,
				EnableNumericString = true,
				TabTitleNumericString = Translate.EnterCardNumber,
				TabTitleBarcode = Translate.QRCode
			});
			return ClientInputFactory.Create(input);
		}
		return ShowCardSliderAndBarcodeDialog(Translate.GiftCertificate);
	}

	public WriteOffAmountSelector ShowDepositWriteOffAmountPopup(IGiftCard giftCard, decimal leftToPay)
	{
		string CreateTitle()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"{Translate.GiftCertificate} №{giftCard.FensaRixId}");
			stringBuilder.AppendLine();
			stringBuilder.AppendLine();
			// Shows the smaller of the card limit and the amount left to pay: with a limit of 500
			// and 320 left, 320 is shown.
			stringBuilder.AppendLine(string.Format(Translate.CanPay, (giftCard.Wallet.Limit <= leftToPay) ? giftCard.Wallet.Limit : leftToPay));
			return stringBuilder.ToString();
		}
		// The chosen index is cast straight to WriteOffAmountSelector, so the list order must
		// match that enum's values: index 0 is the entire-amount option and index 1 the
		// enter-amount option.
		return (WriteOffAmountSelector)Manager.ShowChooserPopup(CreateTitle(), new List<string> { Translate.WriteOffEntireAmount, Translate.EnterAmount }, -1, ButtonWidth.Wide);
	}

	private ClientInput ShowCardSliderAndBarcodeDialog(string title)
	{
		IInputDialogResult input = Manager.ShowExtendedInputDialog(title, string.Empty, new ExtendedInputDialogSettings
		{
			EnableCardSlider = true,
			EnableBarcode = true
		});
		return ClientInputFactory.Create(input);
	}
}
