/*
 * Adds two buttons to the front's plugins menu, one that shows guest loyalty data and one that
 * sends log files. CreatePluginsMenuButtons stores the handles the front returns for these
 * buttons. Dispose releases those handles and copes with being called before the buttons were
 * created.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Domain.Services.Client;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.SendLogs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using System;
using static FensaRix.Domain.Services.Client.ClientInfoAdapter;

namespace FensaRix.Infrastructure.FrontButtons
{
    [Singletone(typeof(IFrontButtonsService))]
    public class FrontButtonsService : IFrontButtonsService, IDisposable
    {
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly IClientService _clientService;
        private readonly ISendLogsService _sendLogsService;
        private readonly ILogger _logger;
        /// <summary>
        /// Each holds the handle the front returned for a button, and stays null until
        /// CreatePluginsMenuButtons runs.
        /// </summary>
        private IDisposable _guestInfoButton;
        private IDisposable _sendLogsButton;

        public FrontButtonsService(IFensaRixMediator fensaRixMediator, IClientService clientService, ISendLogsService sendLogsService)
        {
            _fensaRixMediator = fensaRixMediator;
            _clientService = clientService;
            _sendLogsService = sendLogsService;
            _logger = LogHost.GetLogger<FrontButtonsService>();
        }

        /// <summary>
        /// A second call replaces the stored handles, and Dispose then releases only the latest
        /// pair.
        /// </summary>
        public void CreatePluginsMenuButtons()
        {
            _logger.LogInformation("Try create plugin buttons");
            // One button object is built here, and its OnClick serves every later click on that
            // menu entry.
            _guestInfoButton = PluginContext.Operations.AddButtonToPluginsMenu(
                GuestInfoButton.Caption, new GuestInfoButton(_fensaRixMediator, _clientService).OnClick);

            _sendLogsButton = PluginContext.Operations.AddButtonToPluginsMenu(
                SendLogsButton.Caption, new SendLogsButton(_sendLogsService).OnClick);
        }

        public void Dispose()
        {
            _guestInfoButton?.Dispose();
            _sendLogsButton?.Dispose();
        }
    }
}
