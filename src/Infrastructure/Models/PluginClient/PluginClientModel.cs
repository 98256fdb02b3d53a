/*
 * Serializable snapshot of a plugin client, filled either from JSON through the parameterless
 * constructor or from an IPluginClient by the other constructor. All properties are init-only, so
 * a model keeps the values it was built with.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FensaRix.Domain.Entities.Client;

namespace FensaRix.Infrastructure.Models.PluginClient
{
    public class PluginClientModel
    {
        [JsonConstructor]
        public PluginClientModel()
        {
        }

        public PluginClientModel(IPluginClient client)
        {
            FrontId = client.FrontId;
            FensaRixId = client.FensaRixId;
            FullName = client.FullName;
            CardNumber = client.CardNumber;
            Birthday = client.Birthday;
            Phones = client.Phones;
            IsCheckinedFromPaymentScreen = client.IsCheckinedFromPaymentScreen;
            Loyalty = client.Loyalty;
        }

        public Guid FrontId { get; init; }
        public int FensaRixId { get; init; }
        public string FullName { get; init; }
        public string CardNumber { get; init; }
        public DateTime? Birthday { get; init; }
        public Loyalty Loyalty { get; init; }
        public bool IsCheckinedFromPaymentScreen { get; init; }
        /// <summary>
        /// Starts empty, so a model read from JSON that has no Phones field gets an empty list
        /// rather than null; the IPluginClient constructor replaces it with whatever the client
        /// holds.
        /// </summary>
        public IReadOnlyList<Phone> Phones { get; init; } = Array.Empty<Phone>();
    }
}
