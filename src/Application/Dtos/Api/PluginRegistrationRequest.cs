/*
 * Request payload identifying an organization by its id and name.
 */
using System;
using Newtonsoft.Json;
using FensaRix.Infrastructure.Base;

namespace FensaRix.Application.Dtos.Api;

public record PluginRegistrationRequest(
    Guid OrganizationId,
    string OrganizationName);
