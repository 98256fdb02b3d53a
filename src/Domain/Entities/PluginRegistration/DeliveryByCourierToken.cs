/*
 * Describes the courier-delivery token, read from the DeliveryToken setting and registered under
 * the terminals group name plus the translated delivery label in parentheses. It is handled like
 * the pickup token: a missing value or a failed registration adds a warning but throws nothing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Application.Dtos.Api;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;

namespace FensaRix.Domain.Entities.PluginRegistration;

/// <summary>
/// Built from the host terminals group, which PluginToken keeps as TerminalsGroup for the
/// registration name.
/// </summary>
public class DeliveryByCourierToken(IOperationService operationService, IOptionsMonitor<Configuration> configuration) : PluginToken(operationService.GetHostTerminalsGroup())
{
    private IOperationService _operationService = operationService;
    private IOptionsMonitor<Configuration> _configuration = configuration;

    protected override ILogger Logger => LogHost.GetLogger<DeliveryByCourierToken>();

    public override OrderServiceTypes OrderServiceType => OrderServiceTypes.DeliveryByCourier;

    public override string RegisterOrganizationName => TerminalsGroup.Name + " (" + Translate.Delivery + ")";

    /// <summary>
    /// Read from CurrentValue on every access, so a changed config file is picked up without
    /// rebuilding the token.
    /// </summary>
    public override string ConfigToken => _configuration.CurrentValue.DeliveryToken;
    
    public override void PerformNoConfigValueAction()
    {
        // Clears RegistrationResult and logs the empty value before the warning is shown.
        base.PerformNoConfigValueAction();
        
        _operationService.AddWarningMessage(Translate.NoDeliveryByCourierTokenConfigValue, PluginInfo.Name);
    }

    public override void OnRegistrationFailed()
    {
        // Runs only when a registration result exists and its status is not Success.
        _operationService.AddWarningMessage(Translate.DeliveryByCourierTokenRegistrationFailed, PluginInfo.Name);
    }
}
