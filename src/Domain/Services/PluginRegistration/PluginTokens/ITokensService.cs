/*
 * Exposes the list of plugin tokens.
 */
using System.Collections.Generic;
using FensaRix.Domain.Entities.PluginRegistration;

namespace FensaRix.Domain.Services.PluginRegistration.PluginTokens
{
    public interface ITokensService
    {
        List<PluginToken> Tokens { get; }
    }
}
