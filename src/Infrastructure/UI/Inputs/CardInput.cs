/*
 * Wraps a cleaned card track or barcode value and turns it into a guest lookup request keyed by
 * card token, logging the value first.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.UI.Inputs
{
 public class CardInput : ClientInput
 {
  public CardInput(string inputValue)
   : base(inputValue)
  {
  }

  protected override ILogger Logger => LogHost.GetLogger<CardInput>();

  public override Request ToGuestInfoRequest()
  {
   LogValue();
   return new Request { CardToken = Value };
  }
 }
}
