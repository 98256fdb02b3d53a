/*
 * Changes payment items on the order of the FensaRix loyalty payment system. DeleteDiscount
 * removes an applied discount and returns its sum. AddFensaRixPayment adds one payment of the
 * "FensaRix" type, sets its sum and allowed range, and mirrors it as a BonusPaymentItem on the
 * plugin order. Front calls run with the credentials from GodCredentials.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace FensaRix.Infrastructure.Repositories.PaymentItems
{
	/// <inheritdoc />
	[Transient(typeof(IPaymentItemsRepository))]
	public class PaymentItemsRepository : IPaymentItemsRepository
	{
		private readonly ILogger<PaymentItemsRepository> _logger =
			LogHost.GetLogger<PaymentItemsRepository>();

		public PaymentItemsRepository()
		{
		}

		/// <inheritdoc />
		public decimal DeleteDiscount(
			IPluginOrder pluginOrder,
			Guid discountId,
			IOperationService operationService)
		{
			// The plugin order decides whether this discount id is applied; an unknown id returns
			// zero and changes nothing.
			var appliedDiscount = pluginOrder.TryGetAppliedDiscount(discountId);

			if (appliedDiscount is null)
			{
				return decimal.Zero;
			}

			operationService.DeleteOrderDiscount(appliedDiscount.Discount,
				pluginOrder.GetFrontOrder());

			// Returns the sum recorded on the plugin order's applied discount, so callers learn
			// how much the order total moved.
			return appliedDiscount.DiscountSum;
		}

		/// <inheritdoc />
		public void AddFensaRixPayment(
			IPluginOrder pluginOrder,
			decimal sum,
			decimal minSum,
			decimal maxSum,
			IOperationService operationService)
		{
			var fensaRixPaymentType = FindFensaRixPaymentType(operationService);
			var order = pluginOrder.GetFrontOrder();

			// At most one payment of this type per order: a second call is logged and skipped
			// without touching the existing item or the plugin order.
			if (order.Payments.Any(p => p.Type.Equals(fensaRixPaymentType)))
			{
				using (_logger.BeginScope(order.GetScopeName()))
				{
					_logger.LogInformation("Order already has payment item of type '{PaymentTypeName}'. Skipping duplicate payment addition",
						fensaRixPaymentType.Name);
				}
				return;
			}

			// The new item is created with the sum, then given its minimum and maximum in a second
			// call.
			var paymentItem = operationService.AddPaymentItem(sum,
				null,
				fensaRixPaymentType,
				order,
				operationService.GodCredentials());

			operationService.ChangePaymentItemSum(sum,
				minSum,
				maxSum,
				paymentItem,
				pluginOrder.GetFrontOrder(),
				operationService.GodCredentials());

			// The plugin order's own record is updated only after both Front calls succeed.
			pluginOrder.PaymentItems.AddOrReplace(new BonusPaymentItem(sum,
				fensaRixPaymentType));
		}

		/// <summary>
		/// SingleOrDefault throws if several payment types carry the key. If none does,
		/// PaymentTypeNotFoundException is raised.
		/// </summary>
		private static IPaymentType FindFensaRixPaymentType(IOperationService operationService) =>
			operationService.GetPaymentTypes()
							.SingleOrDefault(x => operationService.GetPaymentSystemKey(x) == "FensaRix") ??
			throw new PaymentTypeNotFoundException(string.Format(Translate.PaymentTypeNotFound,
				"FensaRix"));
	}
}
