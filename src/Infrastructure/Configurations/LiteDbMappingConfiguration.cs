/*
 * Registers custom LiteDB mappings on the global BsonMapper, so they apply wherever that mapper is
 * used. A PaymentItem is stored as a document with its runtime class name under "_type", its
 * payment type and its sum. On read it is rebuilt as the matching subclass. The wrapper is stored
 * as the plain list returned by GetAll, and each element goes through the item mapping in both
 * directions.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using FensaRix.Domain.Entities.PaymentItems;

namespace FensaRix.Infrastructure.Configurations;

public static class LiteDbMappingConfiguration
{
    public static void SetupPaymentItemMapping()
    {
        ConfigurePaymentItemMapping();
        ConfigurePaymentItemsWrapperMapping();
    }

    private static void ConfigurePaymentItemMapping()
    {
        BsonMapper.Global.RegisterType(
            paymentItem => new BsonDocument
            {
                ["_type"] = paymentItem.GetType().Name,
                ["PaymentType"] = BsonMapper.Global.Serialize(paymentItem.PaymentType),
                ["Sum"] = paymentItem.Sum
            },
            bson =>
            {
                var data = bson.AsDocument;
                var type = data["_type"].AsString;
                var paymentType = BsonMapper.Global.Deserialize<PaymentType>(data["PaymentType"]);
                var sum = data["Sum"].AsDecimal;

                PaymentItem paymentItem;

                // The class name is matched by substring. A name matching none of the three
                // subclasses throws rather than producing an item.
                if (type.Contains(nameof(DepositPaymentItem)))
                    paymentItem = new DepositPaymentItem(sum, paymentType);
                else if (type.Contains(nameof(BonusPaymentItem)))
                    paymentItem = new BonusPaymentItem(sum, paymentType);
                else if (type.Contains(nameof(TopUpPaymentItem)))
                    paymentItem = new TopUpPaymentItem(sum, paymentType);
                else
                    throw new InvalidOperationException("Unknown PaymentItem type: " + type);

                return paymentItem;
            }
        );
    }

    private static void ConfigurePaymentItemsWrapperMapping()
    {
        BsonMapper.Global.RegisterType(
            paymentItemsWrapper => BsonMapper.Global.Serialize(paymentItemsWrapper.GetAll()),
            bson => new PaymentItemsWrapper(BsonMapper.Global.Deserialize<List<PaymentItem>>(bson))
        );
    }
}
