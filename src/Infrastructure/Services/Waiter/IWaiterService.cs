/*
 * Waiter actions on an order given by id: check in a card token, uncheck with a waiter PIN, read
 * the loyalty result, and get both payment limits.
 */
using System;
using System.Threading.Tasks;
using FensaRix.SelfHosting.WebApi.Dtos.Responses;

namespace FensaRix.Infrastructure.Services.Waiter
{
 public interface IWaiterService
 {
  Task Checkin(string cardToken, Guid orderId);
  void Uncheckin(string waiterPin, Guid orderId);
  Task<LoyaltyResult> GetLoyalty(Guid orderId);
  Task<(decimal maxPayment, decimal maxPaymentWithCertificate)> GetPaymentLimits(Guid orderId);
 }
}
