/*
 * Describes the pickup token, read from the PickupToken setting and registered under the terminals
 * group name followed by the translated pickup label in parentheses. A missing value or a failed
 * registration only adds a warning and returns, so neither case throws.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Application.Dtos.Api;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;

namespace FensaRix.Domain.Entities.PluginRegistration;

/// <inheritdoc />
public class DeliveryByClientToken(IOperationService operationService, IOptionsMonitor<Configuration> configuration) : PluginToken(operationService.GetHostTerminalsGroup())
{
    private IOperationService _operationService = operationService;
    private IOptionsMonitor<Configuration> _configuration = configuration;

    protected override ILogger Logger => LogHost.GetLogger<DeliveryByClientToken>();

    public override OrderServiceTypes OrderServiceType => OrderServiceTypes.DeliveryByClient;

    /// <summary>
    /// For example, a group named Cafe yields Cafe, a space, then the pickup label inside
    /// parentheses.
    /// </summary>
    public override string RegisterOrganizationName => TerminalsGroup.Name + " (" + Translate.Pickup + ")";

    public override string ConfigToken => _configuration.CurrentValue.PickupToken;
    
    public override void PerformNoConfigValueAction()
    {
        // The base call nulls RegistrationResult, so ValidateRegistration later skips this token
        // instead of calling OnRegistrationFailed.
        base.PerformNoConfigValueAction();
        
        _operationService.AddWarningMessage(Translate.NoPickupTokenConfigValue, PluginInfo.Name);
    }

    public override void OnRegistrationFailed()
    {
        // Called by ValidateRegistration after it logs the failed result; here only a warning is
        // added, with no exception.
        _operationService.AddWarningMessage(Translate.PickupTokenRegistrationFailed, PluginInfo.Name);
    }
}
