/*
 * Holds one DI scope created from LogHost.Services and resolves required services from it.
 * UpdateScopeAndGetScopedService disposes the current scope and opens a fresh one before
 * resolving. Services obtained earlier belong to the disposed scope. Dispose releases whichever
 * scope is current.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Infrastructure.Services.ScopedServiceFactory
{
    [Transient(typeof(IScopedServiceFactory))]
    class ScopedServiceFactory : IScopedServiceFactory, IDisposable
    {
        private IServiceScope _serviceScope = LogHost.Services.CreateScope();

        public TService UpdateScopeAndGetScopedService<TService>()
        {
            UpdateScope();
            return GetScopedService<TService>();
        }

        public TService GetScopedService<TService>()
        {
            return this._serviceScope.ServiceProvider.GetRequiredService<TService>();
        }

        private void UpdateScope()
        {
            this._serviceScope.Dispose();
            this._serviceScope = LogHost.Services.CreateScope();
        }

        public void Dispose()
        {
            this._serviceScope.Dispose();
        }
    }
}
