namespace FensaRix.Application.Api.Exceptions.NetworkExceptions;

/// <summary>
/// The FensaRix server could not be reached: the transaction is sent again later
/// </summary>
public interface INetworkException;
