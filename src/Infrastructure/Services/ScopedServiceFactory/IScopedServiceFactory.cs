/*
 * Resolves scoped services, either from the current scope or after renewing that scope.
 */
namespace FensaRix.Infrastructure.Services.ScopedServiceFactory
{
    public interface IScopedServiceFactory
    {
        TService UpdateScopeAndGetScopedService<TService>();
        TService GetScopedService<TService>();
    }
}
