/*
 * A client phone number with a flag marking the main one.
 */
namespace FensaRix.Domain.Entities.Client;

public class Phone
{
    public string Value { get; set; } = string.Empty;
    public bool IsMain { get; set; }
}
