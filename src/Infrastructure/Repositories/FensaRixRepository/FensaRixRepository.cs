/*
 * Talks to the FensaRix server on behalf of front orders: it looks up guest info by card number or
 * phone, requests discount and bonus data, and closes the server-side transaction when an order is
 * paid. GetGuestInfoAndDiscountWithUpdates chains the steps for one order: it resolves the guest
 * first, then uses the server client id it got back for the discount request. Most calls run
 * inside a logging scope named after the order, and their results are logged. Guest lookup
 * failures are shown as a front warning and rethrown. A failed transaction close becomes a
 * PaymentActionFailedException, and only a successful close unlocks the client in the transaction
 * locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FensaRix.Infrastructure.Base;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using Request = FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo.Request;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Enums;
using FensaRix.Domain.Services.TransactionLocker;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using ServiceStack;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Repositories.FensaRixRepository
{
    [Transient(typeof(IFensaRixRepository))]
    public class FensaRixRepository : IFensaRixRepository
    {
        private readonly ILogger _logger;
        private readonly ITransactionLockerService _transactionLocker;
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly IApiProvider _apiProvider;

        public FensaRixRepository(ITransactionLockerService transactionLocker, IFensaRixMediator fensaRixMediator, IApiProvider apiProvider)
        {
            _transactionLocker = transactionLocker;
            _fensaRixMediator = fensaRixMediator;
            _apiProvider = apiProvider;

            _logger = LogHost.GetLogger<FensaRixRepository>();
        }

        public async Task<GuestInfo> GetGuestInfoAsync(IPluginClient client, Guid orderId = default)
        {
            GuestInfo guestInfo;

            // Card number takes priority, and the phone is used only when no card number is set;
            // with an empty phone list, the request carries a null phone.
            if (string.IsNullOrEmpty(client.CardNumber))
            {
                guestInfo = await GetGuestInfoAsync(new Request {Phone = client.Phones.FirstOrDefault()?.Value}, orderId).ConfigureAwait(false);
            }
            else
            {
                guestInfo = await GetGuestInfoAsync(new Request {CardNumber = client.CardNumber}, orderId).ConfigureAwait(false);
            }

            return guestInfo;
        }

        public async Task<GuestInfo> GetGuestInfoAsync(Request request, Guid orderId = default)
        {
            // If no order is found, frontOrder?.Id below sends Guid.Empty to the mediator instead
            // of an order id.
            var frontOrder = PluginContext.Operations.TryGetOrderById(orderId);
            
            using (_logger.BeginScope(frontOrder.GetScopeName()))
            {
                try
                {
                    var guestInfo = await _fensaRixMediator.GetGuestInfo(request, frontOrder?.Id ?? Guid.Empty).ConfigureAwait(false);
                    
                    _logger.LogInformation($"Guest found on FensaRix Server: Name - '{guestInfo.Fio}', ClientId - '{guestInfo.ClientId}', PhoneNumber - '{guestInfo.Phone}', CardNumber - '{guestInfo.CardNumber}'");
                    return guestInfo;
                }
                catch (Exception exception)
                {
                    // Any failure is shown to the front user as a warning tagged with the plugin
                    // name, then rethrown with its original stack so callers still see the error.
                    PluginContext.Operations.AddWarningMessage(exception.Message, PluginInfo.Name);
                    throw;
                }
            }
        }

        public async Task<decimal> GetBonusBalance(IOrder iikoOrder, int clientId)
        {
            // Runs the full discount request and keeps only the bonus balance from the result.
            return (await GetDiscountAsync(iikoOrder, clientId).ConfigureAwait(false)).BonusBalance;
        }

        /// <summary>
        ///     Ask PrimeHil server for Discount
        /// </summary>
        public async Task<DiscountResult> GetDiscountAsync(IOrder iikoOrder, int clientId)
        {
            using (_logger.BeginScope(iikoOrder.GetScopeName()))
            {
                var discountResult = await _fensaRixMediator.GetDiscount(iikoOrder, clientId).ConfigureAwait(false);
                _logger.LogInformation(CreateLogInfo(discountResult));
                return discountResult;
            }
        }

        /// <summary>
        /// Unlike the overload above, this builds the request from the given item set and calls the
        /// API provider directly instead of the mediator.
        /// </summary>
        public async Task<DiscountResult> GetDiscountAsync(IOrder iikoOrder, IEnumerable<OrderItemEntity> orderItems, int clientId)
        {
            using (_logger.BeginScope(iikoOrder.GetScopeName()))
            {
                var discountRequest = new GetDiscountRequest(iikoOrder, orderItems, clientId);

                var discountResult = await _apiProvider.GetDiscount(discountRequest, iikoOrder).ConfigureAwait(false);

                _logger.LogInformation(CreateLogInfo(discountResult));
                
                return discountResult;
            }
        }

        /// <summary>
        ///     Builds a log line from the discount result
        /// </summary>
        private static string CreateLogInfo(DiscountResult discountResult)
        {
            var info = new StringBuilder();

            // Each value is quoted, so a null or empty field shows as '' in the log line.
            info.Append($"DiscountInfo for '{discountResult.Fio}': ")
                .Append($"BonusBalance='{discountResult.BonusBalance}', ")
                .Append($"DepositBalance='{discountResult.DepositBalance}', ")
                .Append($"LoyaltyLevel='{discountResult.LoyaltyLevel}', ")
                .Append($"MaxBonus='{discountResult.MaxBonus}', ")
                .Append($"MaxDeposit='{discountResult.MaxDeposit}', ")
                .Append($"PrintMessage='{discountResult.PrintMessage}'");

            return info.ToString();
        }

        public async Task GetGuestInfoAndDiscountWithUpdates(IPluginOrder pluginOrder)
        {
            // Fails before any server call when the order has no client attached.
            if (pluginOrder.Client == null)
            {
                throw new InvalidOperationException("Client cannot be null");
            }
            
            var guestInfo = await GetGuestInfoAsync(pluginOrder.Client, pluginOrder.GetFrontOrder().Id).ConfigureAwait(false);
            // Guest info is written onto the client before the discount request. The discount is
            // then requested with the server's ClientId from guestInfo, not the front client id.
            pluginOrder.Client.UpdateGuestInfo(guestInfo);

            var discountResult = await GetDiscountAsync(
                pluginOrder.GetFrontOrder(), 
                guestInfo.ClientId)
                .ConfigureAwait(false);
            
            // Loyalty is updated from both results together; if the discount request throws, the
            // client's guest info is already updated but loyalty is not.
            pluginOrder.Client.Loyalty.Update(discountResult, guestInfo);
        }

        public async Task PayOrderAsync(IPluginOrder pluginOrder)
        {
            using (_logger.BeginScope(pluginOrder.GetScopeName()))
            {
                var closeTransactionResult = await _fensaRixMediator.CloseTransaction(pluginOrder).ConfigureAwait(false);

                // A null result also counts as failure, because ?. yields null, which is not
                // Success.
                if (closeTransactionResult?.Status != ResponseStatus.Success)
                {
                    _logger.LogWarning("Can't close transaction: " + closeTransactionResult.ToJson());
                    // The server's error message is preferred; otherwise the message carries the
                    // status, which is empty when the result itself was null.
                    if(!string.IsNullOrEmpty(closeTransactionResult?.ErrorMessage))
                        throw new PaymentActionFailedException(closeTransactionResult?.ErrorMessage);
                    throw new PaymentActionFailedException("Can't close transaction: " + closeTransactionResult?.Status);
                }
 
                _logger.LogInformation("Transaction closed");

                // The client is unlocked only after a successful close; orders without a client
                // skip this step.
                if (pluginOrder.Client != null)
                {
                    _transactionLocker.UnlockClient(pluginOrder.Client, pluginOrder.GetFrontOrder());
                }
            }
        }
    }
}
