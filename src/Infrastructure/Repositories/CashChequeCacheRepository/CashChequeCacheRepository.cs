/*
 * Keeps a LiteDB-backed record of which orders have a cash cheque, one CashChequeStorage document
 * per order id. Add inserts, Remove deletes the first matching document, and ContainsCashChequeFor
 * checks for any match.
 */
using System;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Infrastructure.Repositories.CashChequeCacheRepository
{
	/// <inheritdoc />
	[Singletone( typeof( ICashChequeCacheRepository ) )]
	public class CashChequeCacheRepository : ICashChequeCacheRepository
	{
		private IDatabaseContext _databaseContext;
		private readonly ILogger _logger;

		public CashChequeCacheRepository( IDatabaseContext databaseContext )
		{
			_databaseContext = databaseContext;
			_logger = LogHost.GetLogger<CashChequeCacheRepository>();
		}

		/// <inheritdoc />
		public void Add( Guid orderId )
		{
			// No existence check is made, so calling Add twice for one order stores two documents.
			var cashcheque = new CashChequeStorage { OrderId = orderId };
			_databaseContext.CashCheques.Insert( cashcheque );
		}

		/// <inheritdoc />
		public void Remove( Guid orderId )
		{
			CashChequeStorage cashCheque =
				_databaseContext.CashCheques.FindOne( x => x.OrderId == orderId );

			// A missing record is logged as a warning under the order id scope and is not an
			// error.
			if ( cashCheque is null )
			{
				using ( _logger.BeginScope( orderId.ToString() ) )
				{
					_logger.LogWarning( "CashCheque not found in database" );
				}

				return;
			}

			// Deletes by the document's own ObjectId, so only the first match found is removed.
			_databaseContext.CashCheques.Delete( cashCheque.Id );
		}

		/// <inheritdoc />
		public bool ContainsCashChequeFor( Guid orderId )
		{
			// True if at least one stored document has this order id.
			return _databaseContext.CashCheques.Exists( x => x.OrderId == orderId );
		}
	}

	/// <summary>
	/// Document stored in the CashCheques collection; Id is the LiteDB key and OrderId links it to
	/// the order.
	/// </summary>
	public class CashChequeStorage
	{
		public LiteDB.ObjectId Id { get; set; }

		public Guid OrderId { get; set; }
	}
}
