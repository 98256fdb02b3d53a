/*
 * Plugin wrapper around a front order. It holds the settable client and gift card and the payment
 * items, and GetFrontOrder gives the underlying order that API calls receive.
 */
using System;
using Resto.Front.Api.Data.Orders;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.PaymentItems;

namespace FensaRix.Domain.Entities.Order;

public interface IPluginOrder
{
    IPluginClient Client { get; set; }
    IGiftCard GiftCard { get; set; }
    PaymentItemsWrapper PaymentItems { get; }

    IOrder GetFrontOrder();
    IAppliedDiscountItem TryGetAppliedDiscount(Guid discountId);
    bool HasTopUpDeposit();
    bool HasGiftCertificatesDishes();
    decimal GetLeftToPaySum();
    string GetScopeName();
    void UpdateClient();
}
