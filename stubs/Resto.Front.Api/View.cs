// Stand-in for the iikoFront plugin API (Resto.Front.Api): the view manager with its dialogs and popups,
// the dialogs' results, the screens and the exceptions, as the FensaRix plugin uses them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    /// <summary>
    /// Five members only; iikoFront's IViewManager has more, such as ShowYesNoPopup, which do not
    /// compile against this stub.
    /// </summary>
    public interface IViewManager
    {
        IInputDialogResult ShowExtendedInputDialog(string title, string message, ExtendedInputDialogSettings settings);

        // The index of the chosen item, -1 when cancelled.
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex = -1,
            ButtonWidth buttonWidth = ButtonWidth.Default);

        void ShowOkPopup(string title, string message);
        void ShowClosePopup(string title, string message);
        void ChangeProgressBarMessage(string message);
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum ButtonWidth
    {
        Default,
        Wide
    }

    public class ExtendedInputDialogSettings
    {
        public bool EnableCardSlider { get; set; }
        public bool EnableBarcode { get; set; }
        public bool EnablePhone { get; set; }
        public bool EnableNumericString { get; set; }
        public string TabTitleBarcode { get; set; }
        public string TabTitlePhone { get; set; }
        public string TabTitleNumericString { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public CardInputDialogResult(string track2) => Track2 = track2;
        public string Track2 { get; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode) => Barcode = barcode;
        public string Barcode { get; }
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber) => PhoneNumber = phoneNumber;
        public string PhoneNumber { get; }
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(decimal number) => Number = number;
        public decimal Number { get; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result) => Result = result;
        public string Result { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }

    public interface IClosedOrderScreen : IScreen
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }

    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException() : base("The payment action was cancelled")
        {
        }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }
}
