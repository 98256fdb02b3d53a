// Stand-in for iikoFront's screens (Resto.Front.Api.UI.IViewManager): dialogs are printed and answered on
// the host's next input line, popups and progress messages are printed.
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace FrontHost
{
    /// <summary>
    /// Turns one input line into a card, barcode, phone, number or text result when that kind is
    /// offered, and returns null on cancel, on end of input, on a kind not offered or on a number
    /// the invariant culture cannot parse; the chooser returns -1 for any answer that is not an
    /// in-range index.
    /// </summary>
    public class ViewManager : IViewManager
    {
        private readonly Host _host;

        public ViewManager(Host host) => _host = host;

        // Answers: card <track2>, barcode <code>, phone <digits>, number <n>, text <s>, cancel; each when offered.
        public IInputDialogResult ShowExtendedInputDialog(string title, string message, ExtendedInputDialogSettings settings)
        {
            var offered = new List<string>();
            if (settings.EnableCardSlider) offered.Add("card");
            if (settings.EnableBarcode) offered.Add("barcode");
            if (settings.EnablePhone) offered.Add("phone");
            if (settings.EnableNumericString) offered.AddRange(new[] { "number", "text" });
            _host.Print($"[dialog] {title}: {message} ({string.Join(", ", offered)})");

            var answer = _host.ReadAnswer();
            var parts = (answer ?? "cancel").Split(new[] { ' ' }, 2);
            var kind = parts[0];
            var value = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            if (kind == "cancel" || !offered.Contains(kind))
            {
                _host.Print(kind == "cancel" ? "[dialog] cancelled" : $"[dialog] '{kind}' is not offered: cancelled");
                return null;
            }

            switch (kind)
            {
                case "card": return new CardInputDialogResult(value);
                case "barcode": return new BarcodeInputDialogResult(value);
                case "phone": return new PhoneInputDialogResult(value);
                case "number" when decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var number):
                    return new NumberInputDialogResult(number);
                case "text": return new StringInputDialogResult(value);
            }

            _host.Print($"[dialog] '{value}' is not a number: cancelled");
            return null;
        }

        // Answer: the index of an item, or cancel.
        public int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex = -1,
            ButtonWidth buttonWidth = ButtonWidth.Default)
        {
            _host.Print($"[chooser] {title}");
            for (var i = 0; i < items.Count; i++)
                _host.Print($"  {i}: {items[i]}");

            var answer = _host.ReadAnswer();
            if (int.TryParse(answer, out var index) && index >= 0 && index < items.Count)
                return index;
            _host.Print("[chooser] cancelled");
            return -1;
        }

        public void ShowOkPopup(string title, string message) => _host.Print($"[popup] {title}: {message}");

        public void ShowClosePopup(string title, string message) => _host.Print($"[popup] {title}: {message}");

        public void ChangeProgressBarMessage(string message) => _host.Print($"[progress] {message}");
    }
}
