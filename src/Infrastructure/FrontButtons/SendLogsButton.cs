/*
 * Handles the log sending button. It lists recent log files as dates, lets the cashier pick one,
 * sends that file through the log service and shows the service's reply. The send blocks on the
 * task while a progress message is shown. Any failure appears as a popup that includes the
 * unwrapped exception message.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.SendLogs;
using FensaRix.Resources;
using System;
using System.IO;

namespace FensaRix.Infrastructure.FrontButtons
{
    public class SendLogsButton
    {
        private readonly ISendLogsService _sendLogsService;
        private readonly ILogger _logger;

        public SendLogsButton(ISendLogsService sendLogsService)
        {
            _sendLogsService = sendLogsService;
            _logger = LogHost.GetLogger<SendLogsButton>();
        }

        public static string Caption => $"{PluginInfo.Name}: {Translate.SendLogs}";

        public void OnClick((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) callBack)
        {
            OnClick(callBack.Item1, callBack.Item2);
        }

        private void OnClick(Resto.Front.Api.UI.IViewManager viewManager, Resto.Front.Api.IReceiptPrinter receiptPrinter)
        {
            try
            {
                _logger.LogInformation("Opening 'SendingLogs' dialog");

                var fileName = ChooseFile(viewManager);
                // A null name means the cashier dismissed the date chooser, so nothing is sent and
                // no popup appears.
                if (fileName == null)
                    return;

                viewManager.ChangeProgressBarMessage(Translate.SendingLogs);
                // GetAwaiter().GetResult() rethrows the task's own exception rather than wrapping
                // it in an AggregateException.
                var result = _sendLogsService.SendLog(fileName)
                                             .GetAwaiter()
                                             .GetResult();

                viewManager.ShowOkPopup(PluginInfo.Name, result);
            }
            catch (Exception e)
            {
                ShowErrorMessagePopup(viewManager, e);
            }
        }

        private void ShowErrorMessagePopup(Resto.Front.Api.UI.IViewManager viewManager, Exception e)
        {
            // Unwrapping still covers exceptions that arrive aggregated, so the popup shows the
            // inner message.
            if (e is AggregateException aggregateException && e.InnerException != null)
                e = aggregateException.InnerException;

            _logger.LogError(e, "An error occurred");
            var errorMessage = $"{Translate.SendingLogsFailed}: {e.Message}";
            viewManager.ShowOkPopup(PluginInfo.Name, errorMessage);
        }

        private string ChooseFile(Resto.Front.Api.UI.IViewManager viewManager)
        {
            // The chosen index is used to pick from this same list, so the date labels must be
            // built from fileNames in the same order.
            var fileNames = _sendLogsService.GetLogFiles(30);
            var result = viewManager
                .ShowChooserPopup(
                    Translate.ChooseDate,
                    _sendLogsService.GetDatesFromNames(fileNames));

            // -1 is the chooser's cancel result; any other index selects the file at that
            // position.
            if (result == -1)
            {
                _logger.LogInformation("Choosing date cancelled");
                return null;
            }

            _logger.LogInformation($"'{Path.GetFileNameWithoutExtension(fileNames[result])}' was chosen");
            return fileNames[result];
        }
    }
}
