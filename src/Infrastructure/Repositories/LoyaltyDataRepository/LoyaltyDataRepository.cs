/*
 * Keeps each loyalty organization's bonus and discount amounts for an order as two external-data
 * strings, keyed by a prefix plus the organization name. Values are written and parsed with the
 * invariant culture, so 12.5 is stored as "12.5" in any locale. GetLoyaltyDataForAllOrganizations
 * reads every configured organization. GetLoyaltyDataForOrder picks one organization from the
 * kitchen of the order's first cooking item. SaveLoyaltyForOrganization writes both values for a
 * single organization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;

namespace FensaRix.Infrastructure.Repositories.LoyaltyDataRepository
{
	/// <summary>
	/// Управляет хранением бонусных данных для карт лояльности
	/// </summary>
	[Transient( typeof( ILoyaltyDataRepository ) )]
	public class LoyaltyDataRepository : ILoyaltyDataRepository
	{
		private IOptionsMonitor<Configuration> _configuration;
		/// <summary>
		/// The organization name is appended to each prefix, so two organizations with the same
		/// name share one pair of keys.
		/// </summary>
		private const string _bonusKey = "fensaRix.guestBillBonus_";
		private const string _discountKey = "fensaRix.guestBillDiscount_";

		private readonly ILogger<LoyaltyDataRepository> _logger;

		/// <summary>
		/// Инициализирует репозиторий хранения данных карты лояльности
		/// </summary>
		public LoyaltyDataRepository( IOptionsMonitor<Configuration> configuration )
		{
			_configuration = configuration;
			_logger = LogHost.GetLogger<LoyaltyDataRepository>();
		}

		/// <summary>
		/// Получает данные для заказа по имени бонусной организации
		/// </summary>
		public Dictionary<Organization, (decimal bonuses, decimal discount)>
			GetLoyaltyDataForAllOrganizations( Guid orderId, IOperationService operationService )
		{
			// One entry per configured organization, read from the configuration's current value
			// at call time.
			var organizationsData = new Dictionary<Organization, (decimal bonuses, decimal discount)>();

			IOrder frontOrder = operationService.GetOrderById( orderId );

			foreach ( Organization organization in _configuration.CurrentValue.Organizations )
			{
				// Convert.ToDecimal below turns a null string into zero and throws FormatException
				// on text that is not a number.
				string bonusesStr = operationService.GetExternalData( frontOrder, _bonusKey + organization.Name );
				string discountStr = operationService.GetExternalData( frontOrder, _discountKey + organization.Name );

				// Dictionary.Add throws if the configuration lists the same organization twice.
				organizationsData.Add( organization,
					(
						Convert.ToDecimal( bonusesStr, CultureInfo.InvariantCulture ),
						Convert.ToDecimal( discountStr, CultureInfo.InvariantCulture )
					)
				);

				LogExternalDataGetOperation( organization, bonusesStr, discountStr, frontOrder );
			}

			return organizationsData;
		}

		/// <summary>
		/// Сохраняет данные для заказа по имени карты лояльности
		/// </summary>
		public void SaveLoyaltyForOrganization(
			Guid orderId,
			KeyValuePair<Organization, (decimal, decimal)> organizationLoyalty,
			IOperationService operationService )
		{
			SaveBonusesToExternalData( orderId, organizationLoyalty, operationService );
			SaveDiscountToExternalData( orderId, organizationLoyalty, operationService );

			LogExternalDataSaveOperation( organizationLoyalty, orderId );
		}

		/// <summary>
		/// Item1 of the tuple is the bonus amount and Item2 is the discount; the two save helpers
		/// must keep that order to match the readers.
		/// </summary>
		private void SaveBonusesToExternalData(
			Guid orderId,
			KeyValuePair<Organization, (decimal, decimal)> organizationLoyalty,
			IOperationService operationService )
		{
			string key = _bonusKey + organizationLoyalty.Key.Name;
			decimal value = organizationLoyalty.Value.Item1;

			// The invariant culture here must match the one used when parsing, or a saved value
			// could fail to read back.
			operationService.AddExternalData( key, value.ToString( CultureInfo.InvariantCulture ), orderId );
		}

		private void SaveDiscountToExternalData(
			Guid orderId,
			KeyValuePair<Organization, (decimal, decimal)> organizationLoyalty,
			IOperationService operationService )
		{
			string key = _discountKey + organizationLoyalty.Key.Name;
			decimal value = organizationLoyalty.Value.Item2;

			operationService.AddExternalData( key, value.ToString( CultureInfo.InvariantCulture ), orderId );
		}

		private void LogExternalDataGetOperation(
			Organization organization,
			string bonuses,
			string discount,
			IOrder order )
		{
			// Logs the raw strings as read, before any conversion, under the order's id as the log
			// scope.
			var stringBuilder = new StringBuilder().AppendLine( $"Get ED '{organization.Name}':" )
										.AppendLine( $"Bonuses = {bonuses}" )
										.AppendLine( $"Discount = {discount}" );

			using ( _logger.BeginScope( order.Id.ToString() ) )
			{
				_logger.LogInformation( stringBuilder.ToString() );
			}
		}

		private void LogExternalDataSaveOperation( KeyValuePair<Organization, (decimal, decimal)> organizationLoyalty, Guid orderId )
		{
			var stringBuilder = new StringBuilder().AppendLine( $"Save ED:" )
								.AppendLine( $"{organizationLoyalty.Key.Name}: Bonuses = {organizationLoyalty.Value.Item1}, Discount = {organizationLoyalty.Value.Item2}" );

			using ( _logger.BeginScope( orderId.ToString() ) )
			{
				_logger.LogInformation( stringBuilder.ToString() );
			}
		}

		/// <summary>
		/// Получает данные для заказа по имени бонусной организации
		/// </summary>
		public (decimal bonuses, decimal discount) GetLoyaltyDataForOrder(
			IOrder frontOrder,
			IOperationService operationService )
		{
			// With no cooking items the kitchen name is empty, so only an organization listing an
			// empty section would match.
			string kitchenName =
				(frontOrder.Items.OfType<IOrderCookingItem>()
						   .FirstOrDefault()?.Kitchen.Name) ?? string.Empty;

			// The first organization whose cooking sections contain the kitchen wins when several
			// list it.
			Organization organization = _configuration.CurrentValue.Organizations.FirstOrDefault( x =>
				x.CookingSections.Contains( kitchenName ) );

			// An order whose kitchen belongs to no organization gets zero bonuses and zero
			// discount.
			if ( organization is null )
			{
				return (decimal.Zero, decimal.Zero);
			}

			string bonusesStr =
				operationService.GetExternalData( frontOrder, _bonusKey + organization.Name);
			string discountStr =
				operationService.GetExternalData( frontOrder, _discountKey + organization.Name);

			return (Convert.ToDecimal( bonusesStr, CultureInfo.InvariantCulture),
					Convert.ToDecimal( discountStr, CultureInfo.InvariantCulture));
		}
	}
}
