/*
 * Product list payload whose organization id and plugin version default, at construction, from the
 * host terminal group and the plugin info.
 */
using System;
using System.Collections.Generic;
using FensaRix.Domain.Entities;
using FensaRix.Infrastructure.Base;
using Resto.Front.Api;

namespace FensaRix.Application.Dtos.Api;

public record DishesRequest(
    IReadOnlyList<Products> Products)
{
    public Guid OrganizationId { get; init; } = PluginContext.Operations.GetHostTerminalsGroup().Id;

    public string PluginVersion { get; init; } = PluginInfo.Version.ToString();
}
