/*
 * Wraps a typed or numeric card number and turns it into a guest lookup request keyed by card
 * number, logging the value first.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.UI.Inputs
{
 public class CardNumberInput : ClientInput
 {
  public CardNumberInput(string inputValue)
   : base(inputValue)
  {
  }

  protected override ILogger Logger => LogHost.GetLogger<CardNumberInput>();

  public override Request ToGuestInfoRequest()
  {
   LogValue();
   return new Request { CardNumber = Value };
  }
 }
}
