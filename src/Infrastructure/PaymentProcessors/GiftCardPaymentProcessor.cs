/*
 * Takes a payment from a gift certificate on top of the shared base payment processor.
 * GetPaymentData refuses a second payment of the same type and asks the cashier for the
 * certificate. It then loads the guest and their discount result, stores a GiftCard on the plugin
 * order and records a DepositPaymentItem. OnPaymentAdded later reads that item and card back to
 * set the Front payment's sum and range, so it relies on GetPaymentData having run first for the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Domain.Enums;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.UI;
using FensaRix.Infrastructure.UI.Inputs;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.PaymentProcessors
{
	/// <summary>
	/// Обработчик оплаты подарочным сертификатом
	/// </summary>
	[Singletone]
	public class GiftCardPaymentProcessor : PluginPaymentProcessorBase
	{
		/// <summary>
		/// Internal so that FindAllPaymentTypes and other code in the assembly can match payment
		/// types to this processor by key.
		/// </summary>
		internal const string GiftCardPaymentSystemKey = "GiftFensaRix";

		/// <inheritdoc />
		public override string PaymentSystemKey => GiftCardPaymentSystemKey;

		/// <inheritdoc />
		public override string PaymentSystemName => "Gift FensaRix";

		/// <inheritdoc />
		public GiftCardPaymentProcessor( ILogger<GiftCardPaymentProcessor> logger,
			IFensaRixRepository fensaRixRepository,
			IOrderCacheService orderCache )
			: base( logger, fensaRixRepository, orderCache )
		{
		}

		/// <inheritdoc />
		protected override async Task GetPaymentData( IPluginOrder pluginOrder,
			IPaymentType paymentType,
			ViewManagerController viewManagerController )
		{
			IOrder order = pluginOrder.GetFrontOrder();
			// Any existing payment of this type counts, so an order carries at most one
			// certificate payment of each such type.
			if ( order.Payments.Count( x => x.Type.Id == paymentType.Id ) >= 1 )
			{
				throw new PaymentActionFailedException(
					string.Format( Translate.CantAddMoreThanOnePayment, paymentType.Name ) );
			}

			ClientInput clientInput = viewManagerController.ShowGiftCertificateInputDialog();

			viewManagerController.Manager.ChangeProgressBarMessage(Translate.WillRecieveGiftCardData);

			// The guest lookup must finish first, because its ClientId is what the discount
			// request below is made for.
			GuestInfo giftCardInfo =
				await FensaRixRepository.GetGuestInfoAsync( clientInput.ToGuestInfoRequest(),
						pluginOrder.GetFrontOrder().Id )
										.ConfigureAwait( false );

			DiscountResult giftCardDiscount =
				await FensaRixRepository.GetDiscountAsync( pluginOrder.GetFrontOrder(),
						giftCardInfo.ClientId )
										.ConfigureAwait( false );

			// A zero or negative deposit ceiling ends the operation before anything is stored on
			// the plugin order.
			if ( giftCardDiscount.MaxDeposit <= decimal.Zero )
			{
				throw new PaymentActionFailedException(
					"Gift card have no positive balance." );
			}

			pluginOrder.GiftCard = new Domain.Entities.GiftCard.GiftCard( giftCardInfo, giftCardDiscount );

			decimal leftToPaySum = pluginOrder.GetLeftToPaySum();

			switch ( viewManagerController.ShowDepositWriteOffAmountPopup( pluginOrder.GiftCard,
						leftToPaySum ) )
			{
				case WriteOffAmountSelector.EntireAmount:
					// Writes off the smaller of the wallet limit and the amount still due. With
					// limit 500 and 300 due the item gets 300; with limit 200 it gets 200.
					if ( pluginOrder.GiftCard.Wallet.Limit <= leftToPaySum )
					{
						pluginOrder.PaymentItems.AddOrReplace(
							new DepositPaymentItem( pluginOrder.GiftCard.Wallet.Limit, paymentType ) );
					}
					else
					{
						pluginOrder.PaymentItems.AddOrReplace(
							new DepositPaymentItem( leftToPaySum, paymentType ) );
					}

					break;
				// A zero sum tells OnPaymentAdded to work out the ceiling itself and let the
				// cashier choose the amount.
				case WriteOffAmountSelector.SelectedAmount:
					pluginOrder.PaymentItems.AddOrReplace(
						new DepositPaymentItem( decimal.Zero, paymentType ) );
					break;
				// Any other choice from the popup, including closing it, cancels the payment.
				default:
					throw new PaymentActionCancelledException();
			}
		}

		/// <inheritdoc />
		protected override void ValidateOrder(IPluginOrder pluginOrder)
		{
			CheckPaymentSumOverflow( pluginOrder.GetFrontOrder() );

			// Paying for a certificate with a certificate is refused after the overflow check has
			// passed.
			if ( pluginOrder.HasTopUpDeposit() )
			{
				Logger.LogInformation(
					"Gift payment not added - cannot apply a gift certificate when paying for a gift certificate." );

				throw new PaymentActionFailedException(
					Translate.CantApplyCertificateWhenPayingForCertificate );
			}
		}

		/// <inheritdoc />
		protected override void OnPaymentAdded( IPluginOrder pluginOrder,
			IPaymentItem paymentItem,
			IOperationService operationService )
		{
			IEnumerable<DepositPaymentItem> paymentItems =
				pluginOrder.PaymentItems.GetAll().OfType<DepositPaymentItem>();

			if ( paymentItems.Any() )
			{
				// Single throws if more than one deposit item is stored, so at most one may exist
				// here.
				DepositPaymentItem depositPaymentItem = paymentItems.Single();

				decimal leftToPaySum = pluginOrder.GetLeftToPaySum();

				// A zero sum means the cashier picks the amount, and the ceiling is the lesser of
				// wallet limit and amount due (limit 500, due 300 gives 300). Otherwise the stored
				// sum is the ceiling. A null GiftCard is only an error in the zero-sum branch.
				var maxSum = depositPaymentItem.Sum == decimal.Zero
					? (pluginOrder.GiftCard ?? throw new InvalidOperationException( "GiftCard cannot be null" )).Wallet.Limit <= leftToPaySum
						? pluginOrder.GiftCard.Wallet.Limit
						: leftToPaySum
					: depositPaymentItem.Sum;

				// Sets the stored sum as the current value, zero as the minimum and maxSum as the
				// maximum. For a fixed amount this pins the range to 0..sum.
				operationService.ChangePaymentItemSum(depositPaymentItem.Sum,
					decimal.Zero,
					maxSum,
					paymentItem,
					pluginOrder.GetFrontOrder(),
					Constants.GodCredentials);

				Logger.LogInformation(
					$"Payment {depositPaymentItem.PaymentType.Name} fixed at {depositPaymentItem.Sum}. MaxSum = {maxSum}." );
			}
		}

		/// <summary>
		/// Returns every Front payment type whose payment system key equals this processor's key;
		/// there can be none or several.
		/// </summary>
		internal static IEnumerable<IPaymentType> FindAllPaymentTypes()
		{
			return PluginContext.Operations.GetPaymentTypes()
				.Where( x => PluginContext.Operations.GetPaymentSystemKey( x ) == GiftCardPaymentSystemKey );
		}
	}
}
