/*
 * Creates the three plugin tokens once, from the operation service and the configuration monitor,
 * and exposes them both by type and as a list. Tokens returns a new list on every call, always in
 * the order common, courier delivery, client delivery. Callers can change that list without
 * affecting the service, while still sharing the token objects.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.PluginRegistration;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Domain.Services.PluginRegistration.PluginTokens
{
    [Singletone(typeof(ITokensService))]
    public class TokensService : ITokensService
    {
        public CommonToken CommonToken { get; }
        public DeliveryByCourierToken DeliveryByCourierToken { get; }
        public DeliveryByClientToken DeliveryByClientToken { get; }

        /// <inheritdoc />
        public TokensService(IOperationService operationService, IOptionsMonitor<Configuration> configuration)
        {
            CommonToken = new CommonToken(operationService, configuration);
            DeliveryByCourierToken = new DeliveryByCourierToken(operationService, configuration);
            DeliveryByClientToken = new DeliveryByClientToken(operationService, configuration);
        }

        public List<PluginToken> Tokens => new List<PluginToken>(3)
        {
            CommonToken,
            DeliveryByCourierToken,
            DeliveryByClientToken
        };
    }
}
