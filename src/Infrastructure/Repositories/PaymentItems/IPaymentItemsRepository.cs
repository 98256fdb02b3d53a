using System;
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Repositories.PaymentItems
{
	/// <summary>
	/// Discounts and FensaRix payments of a front order
	/// </summary>
	public interface IPaymentItemsRepository
	{
		/// <summary>
		/// Removes the applied discount from the order and returns its sum
		/// </summary>
		decimal DeleteDiscount(IPluginOrder pluginOrder, Guid discountId, IOperationService operationService);

		/// <summary>
		/// Adds the FensaRix payment with its sum fixed between minSum and maxSum
		/// </summary>
		void AddFensaRixPayment(IPluginOrder pluginOrder, decimal sum, decimal minSum, decimal maxSum, IOperationService operationService);
	}
}
