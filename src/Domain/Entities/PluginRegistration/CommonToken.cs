/*
 * Describes the common order-service token. Its config value comes from the Token setting, and it
 * registers under the terminals group name unchanged. Unlike the pickup and delivery tokens, both
 * a missing value and a failed registration show an error and throw NeedToShutdownException.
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
public class CommonToken(IOperationService operationService, IOptionsMonitor<Configuration> configuration) : PluginToken(operationService.GetHostTerminalsGroup())
{
    private IOperationService _operationService = operationService;
    private IOptionsMonitor<Configuration> _configuration = configuration;

    protected override ILogger Logger => LogHost.GetLogger<CommonToken>();
    
    public override OrderServiceTypes OrderServiceType => OrderServiceTypes.Common;

    public override string RegisterOrganizationName => TerminalsGroup.Name;

    /// <summary>
    /// Read from CurrentValue on each access, so a reloaded config is seen. A null or whitespace
    /// value makes IsConfigTokenHasValue false.
    /// </summary>
    public override string ConfigToken => _configuration.CurrentValue.Token;
    
    public override void PerformNoConfigValueAction()
    {
        // The base call clears RegistrationResult first, so ValidateRegistration later treats this
        // token as never registered.
        base.PerformNoConfigValueAction();

        _operationService.AddErrorMessage(Translate.NoCommonTokenConfigValue, PluginInfo.Name);
        // A missing common token is fatal here: the error message is added first, then the
        // exception ends the call.
        throw new NeedToShutdownException($"Plugin will be shutdown. {OrderServiceType} token is missing in config file");
    }

    public override void OnRegistrationFailed()
    {
        _operationService.AddErrorMessage(Translate.CommonTokenRegistrationFailed, PluginInfo.Name);
        // Reached from ValidateRegistration only when RegistrationResult is set and is not a
        // success; the error message is added before throwing.
        throw new NeedToShutdownException($"Plugin will be shutdown. {OrderServiceType} token cannot be registered");
    }
}
