/*
 * Maps the result of an input dialog to one of three input kinds, each of which builds its own
 * guest lookup request. Card swipes and barcodes become CardInput after every character other than
 * letters, digits, spaces and hyphens is stripped. Numbers and free text become CardNumberInput,
 * and phone entries become PhoneInput.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.UI.Inputs
{
 public abstract class ClientInput
 {
  protected abstract ILogger Logger { get; }

  public abstract Request ToGuestInfoRequest();
  protected string Value { get; }
  protected ClientInput(string inputValue)
  {
   Value = inputValue;
  }

  protected void LogValue()
  {
   Logger.LogInformation($"Number: [{Value}]");
  }
 }

 public class ClientInputFactory
 {
  private static ILogger Logger => LogHost.GetLogger<ClientInputFactory>();

  public static ClientInput Create(IInputDialogResult inputDialogResult)
  {
   ClientInput CreateCardInput(IInputDialogResult x)
   {
    // Example: a track value of ";1234=5678?" becomes "12345678".
    var regexItem = new Regex("[^a-zA-Z0-9 -]");

    return x switch
    {
     CardInputDialogResult cardInput => new CardInput(regexItem.Replace(cardInput.Track2, "")),
     BarcodeInputDialogResult barcodeInput => new CardInput(regexItem.Replace(barcodeInput.Barcode, "")),
     _ => throw new ArgumentOutOfRangeException(nameof(inputDialogResult))
    };
   }

   // A null result turns into PaymentActionCancelledException, while an unrecognised result type
   // gives ArgumentOutOfRangeException below.
   if (inputDialogResult == null)
   {
    Logger.LogInformation($"Input is null");
    throw new PaymentActionCancelledException();
   }

   return inputDialogResult switch
   {
    CardInputDialogResult cardInput => CreateCardInput(cardInput),
    BarcodeInputDialogResult barcodeInput => CreateCardInput(barcodeInput),
    NumberInputDialogResult numberResult => new CardNumberInput(numberResult.Number.ToString()),
    StringInputDialogResult stringInput => new CardNumberInput(stringInput.Result),
    PhoneInputDialogResult phoneInput => new PhoneInput(phoneInput.PhoneNumber),
    _ => throw new ArgumentOutOfRangeException(nameof(inputDialogResult))
   };
  }
 }
}
