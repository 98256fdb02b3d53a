/*
 * Base for reading and writing JSON values attached to an order as external data. Subclasses
 * supply a key, and an optional postfix lets one subclass hold several values per order. The order
 * is fetched by id on every read and write, so its current state is used.
 */
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace FensaRix.Domain.Entities.ExternalData;

public abstract class AbstractExternalData<T>
{
    /// <summary>
    /// Fetched from LogHost on each use.
    /// </summary>
    private static ILogger Logger => LogHost.GetLogger<AbstractExternalData<T>>();
    private readonly Guid _orderId;
    private readonly IOperationService _operationService;

    protected AbstractExternalData(Guid orderId)
    {
        // An empty order id is rejected with ArgumentException before any lookup.
        EnsureOrderIdIsNotEmpty(orderId);
        _orderId = orderId;
        _operationService = PluginContext.Operations;
    }

    protected AbstractExternalData(Guid orderId, IOperationService operationService)
    {
        EnsureOrderIdIsNotEmpty(orderId);
        _orderId = orderId;
        _operationService = operationService;
    }

    private static void EnsureOrderIdIsNotEmpty(Guid orderId)
    {
        if (orderId.Equals(Guid.Empty)) 
            throw new ArgumentException(nameof(orderId));
    }

    protected abstract string Key { get; }

    protected T RetrieveAndDeserialize(string keyPostfix = null)
    {
        var externalData = _operationService.TryGetOrderExternalDataByKey(GetOrder(), Key + keyPostfix);
            
        Logger.LogInformation($"Get ED with orderId: {_orderId}, key: {Key + keyPostfix}, external data: {externalData}");
            
        // Missing data yields default(T), e.g. Guid.Empty or a null decimal?.
        return externalData == null ? default(T) : JsonConvert.DeserializeObject<T>(externalData, JsonSerializerSettings);
    }
    
    /// <summary>
    /// Values must be written and read with the same postfix, since both join it to Key.
    /// </summary>
    protected void SerializeAndSave(object data, ICredentials credentials, string keyPostfix = null)
    {
        _operationService.AddOrderExternalData(Key + keyPostfix, JsonConvert.SerializeObject(data, JsonSerializerSettings), true,
            GetOrder(), credentials);
        Logger.LogInformation($"Serialized with key: {Key + keyPostfix}, data: {data}");
    }

    private JsonSerializerSettings _jsonSerializerSettings;
    
    /// <summary>
    /// Created once on first use; TypeNameHandling.None writes and reads no type metadata.
    /// </summary>
    private JsonSerializerSettings JsonSerializerSettings => _jsonSerializerSettings ??= new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.None
    };
    
    private IOrder GetOrder() => _operationService.GetOrderById(_orderId);
}
