/*
 * Stores one error text per order in the order's external data under a fixed key. Every method
 * first resolves the order through the IOperationService it is given. TryGetError reads the text,
 * SaveError writes it and TryClear deletes it when present.
 */
using System;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;

namespace FensaRix.Infrastructure.Repositories.ErrorRepository
{
	/// <summary>
	/// Репозиторий для сохранения/получения/удаления ошибок по чекам
	/// </summary>
	[Transient]
	public class ErrorRepository
	{
		/// <summary>
		/// Ключ для сохранения/получения/удаления ошибок
		/// </summary>
		private const string Key = "fensarix-error";

		/// <summary>
		/// Created once per instance from the shared log host rather than injected.
		/// </summary>
		private readonly ILogger<ErrorRepository> _logger
			= LogHost.GetLogger<ErrorRepository>();

		/// <summary>
		/// Создает экземпляр <see cref="ErrorRepository"/>
		/// </summary>
		public ErrorRepository()
		{
		}

		public bool TryGetError(
			Guid orderId,
			IOperationService operationService,
			out string errorText )
		{
			var order = operationService.GetOrderById( orderId );

			// The text read here is logged whatever it is, including when nothing is stored.
			errorText = operationService.TryGetOrderExternalDataByKey( order, Key );

			_logger.LogInformation(
				$"Try get error for order with id ({orderId}). Error: {errorText}" );

			// Both null and empty text count as no error.
			return !string.IsNullOrEmpty( errorText );
		}

		public void SaveError( Guid orderId,
			string errorText,
			IOperationService operationService )
		{
			// A failure to save is logged and swallowed, so callers never see an exception from
			// here.
			try
			{
				operationService.AddExternalData( Key, errorText, orderId );

				_logger.LogInformation( $"Save error ({errorText}) for order with id {orderId}" );
			}
			catch ( Exception e )
			{
				_logger.LogError( e, $"Failed to save error ({errorText}) for order [{orderId}]" );
			}
		}

		public void TryClear( Guid orderId, IOperationService operationService )
		{
			var order = operationService.GetOrderById( orderId );

			// Deletion runs only when a value exists, which keeps a clear on an order without an
			// error a no-op.
			if ( operationService.TryGetOrderExternalDataByKey( order, Key ) is null )
			{
				return;
			}

			operationService.DeleteOrderExternalData( Key, order, operationService.GodCredentials() );
			_logger.LogInformation( $"Clear error for order {orderId}" );
		}
	}
}
