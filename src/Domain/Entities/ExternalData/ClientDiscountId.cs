/*
 * Stores and reads a discount id for an order under a fixed external-data key.
 */
using System;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace FensaRix.Domain.Entities.ExternalData;

public class ClientDiscountId : AbstractExternalData<Guid>
{
    private readonly ILogger<ClientDiscountId> _logger = LogHost.GetLogger<ClientDiscountId>();

    public ClientDiscountId(Guid orderId) : base(orderId)
    {
    }

    protected override string Key => "fensarix.discountId";

    /// <summary>
    /// Returns Guid.Empty when nothing is stored under the key and postfix.
    /// </summary>
    public Guid Get(string keyPostfix = null)
    {
        return RetrieveAndDeserialize(keyPostfix);
    }

    /// <summary>
    /// Any object is accepted, but Get reads the value back as a Guid.
    /// </summary>
    public void Set(object data, ICredentials credentials, string keyPostfix = null)
    {
        SerializeAndSave(data, credentials, keyPostfix);
        _logger.LogInformation($"Write DiscountId to ED: {data}");
    }
}
