/*
 * Waiter-side loyalty actions on front orders. Checkin looks up a guest by card token and stores
 * the guest's discount id for the order. It then finds or creates the matching front client,
 * attaches it and adds the discount if it is not already on the order. Uncheckin reverses this
 * using the stored discount id and the waiter's PIN. GetLoyalty and GetPaymentLimits query the
 * repository for the order's first client and turn the reply into free products, wallets, messages
 * and payment caps. Check-in changes run under GodCredentials, while removals authenticate by the
 * waiter's PIN.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Request = FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo.Request;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.ExternalData;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Client;
using FensaRix.Domain.Services.Exceptions;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using FensaRix.SelfHosting.WebApi.Dtos.Responses;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using ServiceStack;

namespace FensaRix.Infrastructure.Services.Waiter
{
 [Transient(typeof(IWaiterService))]
 public class WaiterService : IWaiterService
 {
  private IFensaRixRepository _fensaRixRepository;
  private IOperationService _operationService;
  private IClientService _clientService;
  private IOptionsMonitor<System.Collections.Generic.List<Organization>> _organizations;
  private readonly ILogger<WaiterService> _logger;

  public WaiterService(IFensaRixRepository fensaRixRepository, IOperationService operationService, IClientService clientService, IOptionsMonitor<System.Collections.Generic.List<Organization>> organizations)
  {
   _fensaRixRepository = fensaRixRepository;
   _operationService = operationService;
   _clientService = clientService;
   _organizations = organizations;
   _logger = LogHost.GetLogger<WaiterService>();
  }

  public async Task Checkin(string cardToken, Guid orderId)
  {
   var guestInfo = await _fensaRixRepository.GetGuestInfoAsync(new Request { CardToken = cardToken }, orderId)
                           .ConfigureAwait(false);

   // The discount id is saved per order so that RemoveDiscountIfNeeded can later find the discount
   // this check-in added.
   SaveDiscountIdIfExists(orderId, guestInfo);

   AddClientToOrder(orderId, CreateOrUpdateBrdClient(guestInfo));
   AddDiscountToOrderIfNeeded(orderId, guestInfo.DiscountId);
  }

  private void SaveDiscountIdIfExists(Guid orderId, GuestInfo guestInfo)
  {
   // Guid.Empty means the guest has no discount, so nothing is stored.
   if (guestInfo.DiscountId != Guid.Empty)
    new ClientDiscountId(orderId).Set(guestInfo.DiscountId, _operationService.GodCredentials());
  }

  public IClient CreateOrUpdateBrdClient(GuestInfo guestInfo)
  {
   var clientInfo = ClientInfoAdapter.Convert(guestInfo);
   // A matching front client is updated in place; only when none is found is a new plugin client
   // created.
   var brdClient = _clientService.TryFindBrdClient(clientInfo);

   if (brdClient != null)
   {
    return UpdateBrdClient(guestInfo, brdClient, clientInfo);
   }

   return _clientService.CreatePluginClient(clientInfo).GetBrdClient();
  }

  public IClient UpdateBrdClient(GuestInfo guestInfo, IClient brdClient, IClientInfo clientInfo)
  {
   _clientService.UpdateGuestInfo(brdClient, clientInfo);

   if (guestInfo.DiscountId != Guid.Empty)
   {
    _clientService.CreateOrUpdateDiscountCardIfNeeded(clientInfo, brdClient.CardNumber);
    // After the discount card is created or updated, the client's card number is written back
    // through the operation service.
    _operationService.ChangeClientCardNumber(brdClient.CardNumber, brdClient, _operationService.GodCredentials());
   }

   // The client is looked up again after the updates, and if it is missing this throws
   // BrdClientNotFoundException instead of returning null.
   return _clientService.TryFindBrdClient(clientInfo) ?? throw new BrdClientNotFoundException();
  }

  private void AddClientToOrder(Guid orderId, IClient client)
  {
   var order = _operationService.GetOrderById(orderId);
   // GodCredentials are used here, so check-in needs no waiter authentication.
   var addClientToOrder = _operationService.AddClientToOrder(_operationService.GodCredentials(), order, client);

   _logger.LogInformation($"Checkin " +
                          $"{client.Surname} " +
                          $"{client.Name} with id='{client.Id}', phone='' " +
                          $"to order: {addClientToOrder}, CustomerIds='{order.CustomerIds?.Join(",")}', " +
                          $"client='{client.Surname} {client.Name}', " +
                          $"client.CardNumber='{client.CardNumber}'");
  }

  public void AddDiscountToOrderIfNeeded(Guid orderId, Guid discountId)
  {
   if (discountId == Guid.Empty)
   {
    return;
   }

   var frontOrder = _operationService.GetOrderById(orderId);
   var discountType = _operationService.GetDiscountTypeById(discountId);

   // Skips the add when a discount of that type is already on the order, so repeated check-ins do
   // not stack it.
   if (frontOrder.Discounts.FirstOrDefault(x => x.DiscountType.Id == discountId) == null)
   {
    _operationService.AddDiscount(discountType, frontOrder, _operationService.GodCredentials());
    _logger.LogInformation("Added discount \"{DiscountName}\" ({DiscountId}) to order {OrderId}", discountType.Name, discountType.Id, orderId);
   }
  }

  public void Uncheckin(string waiterPin, Guid orderId)
  {
   var order = _operationService.GetOrderById(orderId);
   // An order without customers has nothing to undo, so its discount is left alone as well.
   if (!order.CustomerIds.Any())
   {
    return;
   }

   RemoveClient(waiterPin, order);
   RemoveDiscountIfNeeded(waiterPin, orderId);
  }

  private void RemoveClient(string waiterPin, IOrder order)
  {
   // Only the first customer on the order is removed.
   var client = _operationService.GetClientById(order.CustomerIds.First());
   var employee = _operationService.AuthenticateByPin(waiterPin);

   _operationService.RemoveOrderClient(employee, order, client);
  }

  private void RemoveDiscountIfNeeded(string waiterPin, Guid orderId)
  {
   var discountId = new ClientDiscountId(orderId).Get();
   if (discountId != Guid.Empty)
   {
    // The order is read again after the client removal rather than reusing the earlier order
    // object.
    var order = _operationService.GetOrderById(orderId);
    var discountToRemove = order.Discounts.FirstOrDefault(x => x.DiscountType.Id == discountId);

    if (discountToRemove != null)
     _operationService.DeleteDiscount(discountToRemove, order, _operationService.AuthenticateByPin(waiterPin));
   }
  }

  public async Task<LoyaltyResult> GetLoyalty(Guid orderId)
  {
   var order = _operationService.GetOrderById(orderId);
   // On an order with no customers, FirstOrDefault gives Guid.Empty, and that id is still passed
   // to GetClientById.
   var client = _operationService.GetClientById(order.CustomerIds.FirstOrDefault());

   var guestInfo = await _fensaRixRepository.GetGuestInfoAsync(new Request { CardNumber = client.CardNumber }, orderId)
                           .ConfigureAwait(false);

   var discountResult = await _fensaRixRepository.GetDiscountAsync(order, guestInfo.ClientId)
                                .ConfigureAwait(false);

   // A reply without ProductGift counts as a failure. The server's error message is thrown if it
   // is present, otherwise the translated settings hint.
   if (discountResult.ProductGift != null)
   {
    return new LoyaltyResult(freeProducts: discountResult.GetFreeProducts(_operationService),
                             wallets: GetWallets(discountResult),
                             suggestions: GetSuggestions(guestInfo, discountResult));
   }
   else
   {
    throw new Exception(!string.IsNullOrWhiteSpace(discountResult.ErrorMessage) ? discountResult.ErrorMessage : Translate.ErrorDataCheckSettings);
   }
  }

  private static System.Collections.Generic.List<ClientWallet> GetWallets(DiscountResult discountResult)
  {
   // The wallet ids are new on each call, so they cannot match wallets across calls.
   return new System.Collections.Generic.List<ClientWallet>(2)
   {
    new ClientWallet(Guid.NewGuid(), PluginInfo.Name + " Bonus", discountResult.BonusBalance),
    new ClientWallet(Guid.NewGuid(), PluginInfo.Name + " Deposit", discountResult.DepositBalance)
   };
  }

  private static System.Collections.Generic.List<string> GetSuggestions(GuestInfo guestInfo, DiscountResult discountResult)
  {
   var suggestions = new System.Collections.Generic.List<string>(1)
   {
    string.Format(Translate.LoyaltyLevel, guestInfo.LoyaltyLevel)
   };

   // On a null Birthday, ToString gives an empty string, so the birthday line is added only when a
   // date is set.
   if (!string.IsNullOrWhiteSpace(guestInfo.Birthday.ToString()))
    suggestions.Add(string.Format(Translate.Birthday, guestInfo.Birthday.HasValue ? guestInfo.Birthday.Value.ToShortDateString() : null));

   if (!string.IsNullOrWhiteSpace(discountResult.PrintMessage))
    suggestions.Add(discountResult.PrintMessage);

   return suggestions;
  }

  public async Task<(decimal maxPayment, decimal maxPaymentWithCertificate)> GetPaymentLimits(Guid orderId)
  {
   var pluginOrder = new PluginOrder(orderId);
   await _fensaRixRepository.GetGuestInfoAndDiscountWithUpdates(pluginOrder).ConfigureAwait(false);

   var loyalty = pluginOrder.Client.Loyalty;
   // Organization limits apply only when organizations are configured and the front order is in
   // Bill status; otherwise the generic limits are used.
   return _organizations.CurrentValue.Any() && pluginOrder.GetFrontOrder().Status == OrderStatus.Bill
    ? GetPaymentLimitsForOrganization(pluginOrder, loyalty)
    : GetPaymentLimits(loyalty);
  }

  private (decimal maxPayment, decimal maxPaymentWithCertificate) GetPaymentLimitsForOrganization(IPluginOrder pluginOrder, Loyalty loyalty)
  {
   decimal maxPayment;

   var bonusesPaymentLimit = new PaymentSumByOrganization(pluginOrder.GetFrontOrder()).Get(out var organizationName);
   // When PaymentSumByOrganization returns null, the bonus cap falls back to 0.
   maxPayment = bonusesPaymentLimit ?? default;

   _logger.LogInformation($"Organization: {organizationName}. BonusesED: {maxPayment}");

   var maxPaymentWithCertificate = loyalty.Balance.Deposit.Limit;
   return (maxPayment, maxPaymentWithCertificate);
  }

  private (decimal maxPayment, decimal maxPaymentWithCertificate) GetPaymentLimits(Loyalty loyalty)
  {
   // Example: a bonus limit of 300 and a discount sum of 50 give a maxPayment of 350. In both
   // branches the certificate cap is the deposit limit alone.
   var maxPayment = loyalty.Balance.Bonus.Limit + loyalty.DiscountSum;
   var maxPaymentWithCertificate = loyalty.Balance.Deposit.Limit;

   return (maxPayment, maxPaymentWithCertificate);
  }
 }
}
