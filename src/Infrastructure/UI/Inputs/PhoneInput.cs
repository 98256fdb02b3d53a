/*
 * Wraps a phone number from the input dialog and turns it into a guest lookup request keyed by
 * phone, logging the value first.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.UI.Inputs
{
 public class PhoneInput : ClientInput
 {
  public PhoneInput(string inputValue)
   : base(inputValue)
  {
  }

  protected override ILogger Logger => LogHost.GetLogger<PhoneInput>();

  public override Request ToGuestInfoRequest()
  {
   LogValue();
   return new Request { Phone = Value };
  }
 }
}
