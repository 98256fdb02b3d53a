/*
 * Takes payment for topping up a gift certificate's balance, passing the real work to the injected
 * top-up service. ValidateOrder allows a top-up only when the plugin order holds no bonus or
 * deposit payment items and contains gift-certificate dishes. Each failed check is logged and
 * raised as a PaymentActionFailedException. After the Front payment is added, its sum and range
 * are fixed at zero.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.TopUp;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.UI;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.PaymentProcessors
{
	/// <summary>
	/// Обработчик пополнения подарочного сертификата
	/// </summary>
	[Singletone]
	public class GiftCardTopUpPaymentProcessor : PluginPaymentProcessorBase
	{
		/// <inheritdoc />
		public override string PaymentSystemKey => "GiftFensaRixTopUp";

		/// <inheritdoc />
		public override string PaymentSystemName => "Gift FensaRix:Top-up";

		/// <summary>
		/// Set only in the constructor and used only by GetPaymentData.
		/// </summary>
		private ITopUpService _topUpService;

		/// <inheritdoc />
		public GiftCardTopUpPaymentProcessor( ILogger<GiftCardTopUpPaymentProcessor> logger,
			IFensaRixRepository fensaRixRepository,
			IOrderCacheService orderCache,
			ITopUpService topUpService )
			: base( logger, fensaRixRepository, orderCache )
		{
			this._topUpService = topUpService;
		}

		/// <inheritdoc />
		protected override async Task GetPaymentData( IPluginOrder pluginOrder,
			IPaymentType paymentType,
			ViewManagerController viewManagerController )
		{
			// The payment dialog, data lookup and item creation all happen in the top-up service,
			// not here.
			await _topUpService.AddTopUp( pluginOrder, paymentType, viewManagerController )
				.ConfigureAwait( false );
		}

		/// <inheritdoc />
		protected override void ValidateOrder(IPluginOrder pluginOrder)
		{
			IReadOnlyList<PaymentItem> orderPaymentItems = pluginOrder.PaymentItems.GetAll();

			// The checks run in a fixed order, so an order breaking several rules reports only the
			// first: bonus items, then deposit items, then dishes.
			if (orderPaymentItems.OfType<BonusPaymentItem>().Any())
			{
				Logger.LogInformation("Can not top-up the gift certificate balance. The order has a discount.");

				throw new PaymentActionFailedException(Translate.CantTopUpCertificateDiscountInOrder);
			}

			// A deposit item means a certificate is already paying for this order, and the two
			// operations may not mix.
			if (orderPaymentItems.OfType<DepositPaymentItem>().Any())
			{
				Logger.LogInformation("Can not top-up the gift certificate balance. There is a gift certificate in the payment list.");

				throw new PaymentActionFailedException(Translate.CantTopUpCertificateDeleteItFromOrder);
			}

			if (!pluginOrder.HasGiftCertificatesDishes())
			{
				Logger.LogInformation(
					"Wrong dish to top up the gift card balance.");

				throw new PaymentActionFailedException(
					Translate.InvalidDishToTopUpCertificate);
			}
		}

		/// <inheritdoc />
		protected override void OnPaymentAdded( IPluginOrder pluginOrder,
			IPaymentItem paymentItem,
			IOperationService operationService )
		{
			// Zero for sum, minimum and maximum leaves the cashier no amount to enter on this
			// payment.
			operationService.ChangePaymentItemSum( decimal.Zero,
				minSum: 0,
				maxSum: 0,
				paymentItem,
				pluginOrder.GetFrontOrder(),
				Constants.GodCredentials );
		}
	}
}
