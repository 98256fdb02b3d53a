/*
 * Adds the host restaurant's department id, terminal id and name to a Sentry scope as tags, and
 * attaches the restaurant and terminal objects as contexts.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Sentry;

namespace FensaRix.Infrastructure.Extensions;

public static class ScopeExtensions
{
    public static void AddRestaurantContext(this Scope scope)
    {
        // Any exception is swallowed, so enrichment never breaks the caller. A failure after some
        // tags are set leaves those tags on the scope.
        try
        {
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            var terminal = PluginContext.Operations.GetHostTerminal();

            scope.AddRestaurantInfoTags(restaurant, terminal);
            scope.AddRestaurantInfoContext(restaurant, terminal);
        }
        catch (Exception)
        {
        }
    }

    private static void AddRestaurantInfoTags(this Scope scope, IRestaurant restaurant, ITerminal terminal)
    {
        scope.SetTag("restaurant.department_id", restaurant.DepartmentId.ToString());
        scope.SetTag("restaurant.terminal_id", terminal.Id.ToString());
        scope.SetTag("restaurant.name", restaurant.Name);
    }

    private static void AddRestaurantInfoContext(this Scope scope, IRestaurant restaurant, ITerminal terminal)
    {
        scope.Contexts["Restaurant"] = restaurant;
        scope.Contexts["Terminal"] = terminal;
    }
}
