/*
 * Performs one-time plugin warm-up after the tokens are registered. Only the main instance, as
 * given by Program.IsMain, starts the new-clients polling, the discount update and the background
 * menu upload. Every instance registers processors, front notification subscriptions and plugin
 * menu buttons. The work runs synchronously and the method returns a completed task; any exception
 * is logged and rethrown to the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Domain.Services.NewClients;
using FensaRix.Domain.Services.ProcessorsRegistration;
using FensaRix.Infrastructure.FrontButtons;
using FensaRix.Infrastructure.FrontNotifications.Services;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Domain.Services.PluginRegistration.Preparation
{
    [Singletone(typeof(IPreparationService))]
    public class PreparationService : IPreparationService
    {
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly IMenuPreparation _menu;
        private readonly INewClientsService _newClientsService;
        private readonly IFrontNotificationsService _frontNotificationsService;
        private readonly IFrontButtonsService _frontButtonsService;
        private readonly IProcessorsRegistrationService _processorsRegistrationService;

        private readonly ILogger _logger;


        public PreparationService(
            IFensaRixMediator fensaRixMediator,
            IMenuPreparation menu,
            INewClientsService newClientsService,
            IFrontNotificationsService frontNotificationsService,
            IFrontButtonsService frontButtonsService,
            IProcessorsRegistrationService processorsRegistrationService
        )
        {
            _fensaRixMediator = fensaRixMediator;
            _menu = menu;
            _newClientsService = newClientsService;
            _frontNotificationsService = frontNotificationsService;
            _frontButtonsService = frontButtonsService;
            _processorsRegistrationService = processorsRegistrationService;

            _logger = LogHost.GetLogger<PreparationService>();
        }

        public Task WarmUpPlugin(CancellationToken cancellationToken)
        {
            try
            {
                if (Program.IsMain)
                {
                    _newClientsService.GetNewClientsRepeat(cancellationToken);
                    _fensaRixMediator.UpdateDiscounts();
                    // The menu upload starts on the thread pool and is not awaited, so warm-up
                    // goes on without it. The token only stops the task from starting if
                    // cancellation was already requested.
                    Task.Run(_menu.UploadMenuAsync, cancellationToken);
                }

                _processorsRegistrationService.RegisterProcessors();
                _frontNotificationsService.RegisterNotificationSubscriptions();
                _frontButtonsService.CreatePluginsMenuButtons();

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                LogException(e);
                // Rethrowing hands the error to StartPlugin, which logs it again and shuts the
                // plugin down.
                throw;
            }
        }

        private void LogException(Exception e)
        {
            // An AggregateException is replaced by its inner exception, one level only, so the log
            // shows the underlying error.
            if (e is AggregateException aEx && e.InnerException != null)
            {
                e = aEx.InnerException;
            }

            _logger.LogError(e, "An error occurred");
        }
    }
}
