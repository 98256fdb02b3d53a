using System;
using System.Net.Http;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Exceptions;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Информация для отправки запроса к API
/// </summary>
/// <param name="ApiRoute">Путь запроса к API</param>
/// <param name="Method">Тип запроса</param>
public record Request(string ApiRoute, HttpMethod Method)
{
    /// <summary>
    /// Версия апи
    /// </summary>
    private const string ApiVersion = "v3";
    
    /// <summary>
    /// Конфигурация
    /// </summary>
    private static Configuration Configuration => Program.Services.GetRequiredService<IOptionsMonitor<Configuration>>().CurrentValue;
    
    /// <summary>
    /// Тело запроса
    /// </summary>
    public object Data { get; set; }

    /// <summary>
    /// Таймаут запроса
    /// </summary>
    public TimeSpan? Timeout { get; set; }

    /// <summary>
    /// Тип заказа
    /// </summary>
    public OrderServiceTypes? OrderServiceType { get; set; }

    /// <summary>
    /// Дополнительные параметры запроса
    /// </summary>
    public string QueryParameters { get; set; } = "";

    /// <summary>
    /// Заказ iiko
    /// </summary>
    public IOrder IikoOrder { get; set; }

    /// <summary>
    /// Создать объект HttpRequestMessage
    /// </summary>
    /// <returns>HttpRequestMessage</returns>
    public virtual HttpRequestMessage GetHttpRequestMessage()
    {
        // The URL carries the token picked by order service type.
        var httpRequestMessage = new HttpRequestMessage(Method, CombineUrl());

        // Only POST gets a body; other methods send no Data.
        if (Method != HttpMethod.Post)
        {
            return httpRequestMessage;
        }

        var serializedContent = GetSerializedData();
        httpRequestMessage.Content = new StringContent(serializedContent, Encoding.UTF8, "application/json");

        return httpRequestMessage;
    }

    /// <summary>
    /// Получить сериализованный в json Data
    /// </summary>
    /// <returns>json Data</returns>
    public string GetSerializedData()
    {
        return JsonConvert.SerializeObject(Data);
    }

    /// <summary>
    /// Соеденить URL адрес
    /// </summary>
    /// <returns></returns>
    protected string CombineUrl()
    {
        var fensaRixToken = DefineFensaRixToken(OrderServiceType);

        // An empty value leaves out the "?" separator.
        var queryParameters = QueryParameters != string.Empty ? "?" + QueryParameters : QueryParameters;

        // Shape: {address}/api/iiko/v3/{route}/{token}?{query}.
        return Configuration.FensaRixApiAddress + "/api/iiko/" + ApiVersion + "/" + ApiRoute + "/" + fensaRixToken + queryParameters;
    }

    /// <summary>
    /// Определить какой токен будет использован для запроса к приложению Приму
    /// </summary>
    /// <param name="orderServiceType">Тип заказа</param>
    /// <returns>Токен</returns>
    private string DefineFensaRixToken(OrderServiceTypes? orderServiceType)
    {
        // A null or unlisted service type falls back to the common token.
        var token = orderServiceType switch
        {
            OrderServiceTypes.Common => Configuration.Token,
            OrderServiceTypes.DeliveryByCourier => Configuration.DeliveryToken,
            OrderServiceTypes.DeliveryByClient => Configuration.PickupToken,
            _ => Configuration.Token
        };

        // A blank token throws instead of building a URL without one.
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new TokenNotSetInConfigException($"FensaRix token '{token}' is missing for service type '{orderServiceType}'");
        }
        
        return token;
    }
}
