namespace FensaRix.Domain.Enums;

/// <summary>
/// Index chosen in the gift certificate write-off chooser
/// </summary>
public enum WriteOffAmountSelector
{
    /// <summary>
    /// Cancelled is -1, so it never collides with a real chooser index.
    /// </summary>
    Cancelled = -1,
    EntireAmount = 0,
    SelectedAmount = 1
}
