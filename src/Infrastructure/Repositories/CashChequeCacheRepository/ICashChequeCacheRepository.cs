using System;

namespace FensaRix.Infrastructure.Repositories.CashChequeCacheRepository
{
	/// <summary>
	/// Orders whose cash cheque was printed, kept until their transaction is sent
	/// </summary>
	public interface ICashChequeCacheRepository
	{
		void Add( Guid orderId );
		void Remove( Guid orderId );
		bool ContainsCashChequeFor( Guid orderId );
	}
}
