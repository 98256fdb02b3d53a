/*
 * Shows a modal WPF window with a client's loyalty summary and blocks the calling thread until the
 * operator chooses an action or the window's thread work ends. The window runs on a new STA thread
 * because WPF needs one. The caller waits on a ManualResetEventSlim that is set either when an
 * action is chosen or in a finally block once the dialog code finishes. The result starts as Save,
 * so if the dialog ends without a choice, Save is returned.
 */
using FensaRix.Infrastructure.UI.LoyaltyActionsWindow;
using FensaRix.Domain.Entities.Client;
using System.Collections.Generic;
using System.Linq;
using FensaRix.Resources;
using System.Windows;
using System.Threading;
using System;
using FensaRix.Infrastructure.Base;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Text;

namespace FensaRix.Infrastructure.Services.LoyaltyActionsWindow
{
    public class LoyaltyActionsWindowService : ILoyaltyActionsWindowService
    {
        public LoyaltyWindowAction ShowLoyaltyActionsWindow(IPluginClient client, List<LoyaltyWindowAction> availableActions)
        {
            var guestInfoMessage = BuildGuestInfoMessage(client);
            // Returned when the window ends without the choice callback firing.
            var chosenAction = LoyaltyWindowAction.Save;
            var windowClosedEvent = new ManualResetEventSlim(false);
            RunInStaThread(() =>
            {
                try
                {
                    // The callback runs on the window thread and writes the captured variable
                    // before calling Set, so the waiting thread sees the chosen value once Wait
                    // returns.
                    ShowLoyaltyActionsWindow(guestInfoMessage, availableActions, action =>
                    {
                        chosenAction = action;
                        windowClosedEvent.Set();
                    });
                }
                finally
                {
                    // Releases the waiting caller even when the dialog ends without a choice;
                    // setting an already-set event has no further effect.
                    windowClosedEvent.Set();
                }
            });
            
            // Blocks this thread, with no timeout, until the STA thread signals.
            windowClosedEvent.Wait();

            return chosenAction;
        }

        private string BuildGuestInfoMessage(IPluginClient client)
        {
            var infoMessage = new StringBuilder();
            infoMessage.AppendLine(string.Format(Translate.FullName, client.FullName));
            if (client.Birthday.HasValue)
            {
                infoMessage.AppendLine(string.Format(Translate.Birthday, client.Birthday.Value.ToShortDateString()));
            }
            // An empty or null level still adds a blank line, since AppendLine is then given
            // string.Empty.
            infoMessage.AppendLine(!string.IsNullOrEmpty(client.Loyalty.Level) ? string.Format(Translate.LoyaltyLevel, client.Loyalty.Level) : string.Empty);
            infoMessage.AppendLine(string.Format(Translate.BonusBalance, client.Loyalty.Balance.Bonus.Sum));
            infoMessage.AppendLine(string.Format(Translate.DepositBalance, client.Loyalty.Balance.Deposit.Sum));
            infoMessage.AppendLine(string.Format(Translate.DiscountSum, client.Loyalty.DiscountSum));

            // The gift line appears only when there is at least one gift, with product names
            // joined by commas.
            if (client.Loyalty.ProductGifts.Any())
            {
                infoMessage.AppendLine(string.Format(Translate.GiftDishes, string.Join(", ", client.Loyalty.ProductGifts.Select(x => x.ProductName))));
            }

            infoMessage.AppendLine($"{Translate.CanPayWithBonuses} {client.Loyalty.Balance.Bonus.Limit}");
            infoMessage.AppendLine();

            return infoMessage.ToString();
        }

        private void RunInStaThread(Action action)
        {
            // The thread is a foreground thread and is never joined; the caller synchronizes
            // through the event instead.
            var staThread = new Thread(() => action());
            // Must be set before Start, since WPF windows can only be created on STA threads.
            staThread.SetApartmentState(ApartmentState.STA);

            staThread.Start();
        }

        private void ShowLoyaltyActionsWindow(string guestInfoMessage, List<LoyaltyWindowAction> availableActions, 
            Action<LoyaltyWindowAction> onActionChosen)
        {
            var window = CreateLoyaltyActionsWindow();
            // When the view reports a choice, the caller is released first. The window is then
            // closed and its thread's dispatcher shut down through Dispatcher.Invoke.
            window.Content = new LoyaltyActionsWindowView(guestInfoMessage, availableActions, action =>
            {
                onActionChosen(action);
                window.Dispatcher.Invoke(() =>
                {
                    window.Close();
                    // Shutting down the dispatcher lets the STA thread finish after the dialog
                    // loop exits.
                    window.Dispatcher.InvokeShutdown(); 
                });                
            });
            // ShowDialog runs a nested message loop on this thread and returns after Close.
            window.ShowDialog();
        }

        /// <summary>
        /// Borderless, fixed-size, topmost window, sized to its content and centered on screen,
        /// with a soft drop shadow. The title is the plugin name even though no title bar is shown.
        /// </summary>
        private Window CreateLoyaltyActionsWindow()
            => new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = PluginInfo.Name,
                WindowStyle = WindowStyle.None,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 50,
                    Direction = -90,
                    ShadowDepth = 2,
                    Color = Colors.Black,
                    RenderingBias = RenderingBias.Quality
                },
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
    }
}
