/*
 * Serializable snapshot of a client's two ids and full name for a JSON transaction.
 */
using System;
using Newtonsoft.Json;
using FensaRix.Domain.Entities.Client;

namespace FensaRix.Application.Dtos.JsonTransaction;

public record Client
{
    public int FensaRixId { get; set; }
    public Guid FrontId { get; set; }
    public string FullName { get; set; }
    
    [JsonConstructor]
    public Client() { }

    /// <summary>
    /// Copies only the three identity fields; loyalty and phones are left out.
    /// </summary>
    public static Client Create(IPluginClient pluginClient)
    {
        return new Client
        {
	        FensaRixId = pluginClient.FensaRixId,
            FrontId = pluginClient.FrontId,
            FullName = pluginClient.FullName
        };
    }
}
