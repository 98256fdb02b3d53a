/*
 * Contract for per-order loyalty amounts, a bonuses and a discount decimal held for each
 * Organization. They are read for all organizations, saved one organization at a time, or read as
 * one pair for an IOrder. Each call takes the IOperationService to work through.
 */
using System;
using System.Collections.Generic;
using FensaRix.Infrastructure.Configurations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Repositories.LoyaltyDataRepository
{
	public interface ILoyaltyDataRepository
	{
		Dictionary<Organization, (decimal bonuses, decimal discount)>
			GetLoyaltyDataForAllOrganizations( Guid orderId, IOperationService operationService );

		void SaveLoyaltyForOrganization(
			Guid orderId,
			KeyValuePair<Organization, (decimal, decimal)> organizationLoyalty,
			IOperationService operationService );

		(decimal bonuses, decimal discount) GetLoyaltyDataForOrder(
			IOrder frontOrder,
			IOperationService operationService );
	}
}
