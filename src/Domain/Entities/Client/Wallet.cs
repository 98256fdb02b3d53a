/*
 * An amount with its limit; the empty constructor is marked for JSON deserialization.
 */
using Newtonsoft.Json;

namespace FensaRix.Domain.Entities.Client;

public class Wallet
{
    public decimal Sum { get; set; }
    public decimal Limit { get; set; }

    [JsonConstructor]
    public Wallet()
    {

    }

    public Wallet(decimal sum, decimal limit)
    {
        Sum = sum;
        Limit = limit;
    }
}
