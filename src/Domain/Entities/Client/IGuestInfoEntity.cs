namespace FensaRix.Domain.Entities.Client;

/// <summary>
/// A FensaRix guest: a client or a gift certificate
/// </summary>
public interface IGuestInfoEntity
{
    /// <summary>
    /// Id on the FensaRix side; CloseTransaction sends 0 when there is no client.
    /// </summary>
    int FensaRixId { get; }
    string FullName { get; }
}
