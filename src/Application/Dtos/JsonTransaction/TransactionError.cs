/*
 * Serializable error record that keeps the bonus and deposit amounts written off by an order's
 * payments when the error occurred.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;

namespace FensaRix.Application.Dtos.JsonTransaction;

public record TransactionError
{
    public string ErrorMessage { get; set; }

    public ErrorType ErrorType { get; set; }

    public DateTime ErrorDate { get; set; }

    public decimal BonusWriteOff { get; set; }

    public decimal DepositWriteOff { get; set; }

    /// <summary>
    /// Parameterless constructor that lets Json.NET create the object and fill its properties
    /// through their setters.
    /// </summary>
    [JsonConstructor]
    public TransactionError() { }

    public TransactionError(string errorMessage, ErrorType errorType, DateTime errorDate,
        IPluginOrder pluginOrder)
    {
        ErrorMessage = errorMessage;
        ErrorType = errorType;
        ErrorDate = errorDate;
        // Takes the Sum of the first bonus payment item. A null order, or an order with no such
        // item, leaves 0.
        BonusWriteOff = pluginOrder?.PaymentItems.GetAll()
            .OfType<BonusPaymentItem>().FirstOrDefault()?.Sum ?? default;
        DepositWriteOff = pluginOrder?.PaymentItems.GetAll()
            .OfType<DepositPaymentItem>().FirstOrDefault()?.Sum ?? default;
    }
}
