/*
 * LiteDB document for an order, keyed by Id, with optional client and gift card snapshots and its
 * payment items.
 */
using System;
using LiteDB;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Models.GiftCard;
using FensaRix.Infrastructure.Models.PluginClient;

namespace FensaRix.Infrastructure.Models.PluginOrder
{
    public class PluginOrderModel
    {
        [BsonId]
        public Guid Id { get; set; }
        public PluginClientModel Client { get; set; }
        /// <summary>
        /// Starts as a new wrapper, so a model created with new never begins with null payment
        /// items.
        /// </summary>
        public PaymentItemsWrapper PaymentItems { get; set; } = new();
        public GiftCardModel GiftCard { get; set; }
    }
}
