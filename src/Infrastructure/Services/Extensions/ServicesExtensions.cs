/*
 * Registers types of the executing assembly in a dependency-injection container by scanning them
 * with reflection. Each public extension method selects types by one rule and adds them to the
 * collection it returns for chaining: direct ApiController subclasses, classes marked with a
 * lifetime attribute, concrete IHostedService classes, or concrete MediatR request and
 * notification handlers. All scans go through EnumerateTypes, which copes with assemblies where
 * some types fail to load. Attribute-driven registrations map the attribute type to a lifetime
 * and, when a service type is declared, check that the implementation can serve it.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using FensaRix.Infrastructure.Services.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace FensaRix.Infrastructure.Services.Extensions
{
    public static class ServicesExtensions
    {
        private class StrictServiceDescriptor : ServiceDescriptor
        {
            public StrictServiceDescriptor(Type serviceType, Type implementationType, ServiceLifetime lifetime)
                : base(serviceType, implementationType, lifetime)
            {
                // Rejects the pairing when the descriptor is built, so a bad attribute fails at
                // startup. The implementation must be assignable to the service type, or implement
                // a closed form of it when the service type is an open generic interface: IRepo<>
                // with a class implementing IRepo<Order> passes only through the second check.
                if (!serviceType.IsAssignableFrom(implementationType) && !serviceType.IsGenericInterfaceFrom(implementationType))
                    throw new ArgumentException(
                        implementationType + " cannot be assinged to type " + serviceType + ".");
            }
        }

        public static IServiceCollection AddControllers(this IServiceCollection services)
        {
            // Only classes whose immediate base type is ApiController match, so a controller
            // deriving from an intermediate controller class is not registered.
            foreach (var type in EnumerateTypes(type => type.BaseType == typeof(ApiController)))
            {
                if (!type.IsClass)
                {
                    throw new InvalidOperationException("Controller must be a reference type.");
                }
                // Registered as its own concrete type with scoped lifetime.
                services.AddScoped(type.AsType());
            }

            return services;
        }

        public static IServiceCollection AddAll<TAttribute>(this IServiceCollection services)
            where TAttribute : ServiceLifeTimeAttribute
        {
            // Each call handles one lifetime attribute, so every lifetime needs its own AddAll
            // call.
            foreach (var type in EnumerateTypes(type => type.IsDefined(typeof(TAttribute))))
            {
                AddOne<TAttribute>(services, type);
            }

            return services;
        }

        private static void AddOne<TAttribute>(IServiceCollection services, TypeInfo type)            
            where TAttribute : ServiceLifeTimeAttribute
        {
            // Maps the generic attribute type, not the instance found on the class, to a lifetime.
            // Any other ServiceLifeTimeAttribute subtype throws ArgumentOutOfRangeException before
            // anything is added.
            static ServiceLifetime AttributeToLifetime(Type lifeTimeAttribute)
            {
                if (lifeTimeAttribute == typeof(SingletoneAttribute))
                    return ServiceLifetime.Singleton;
                if (lifeTimeAttribute == typeof(TransientAttribute))
                    return ServiceLifetime.Transient;
                if (lifeTimeAttribute == typeof(ScopedAttribute))
                    return ServiceLifetime.Scoped;
                throw new ArgumentOutOfRangeException(nameof(TAttribute));
            }

            var lifeTime = AttributeToLifetime(typeof(TAttribute));
            var implementationType = type.AsType();

            // With no ServiceType on the attribute, the class is registered as itself, so
            // consumers must depend on the concrete type.
            if (type.GetCustomAttribute<TAttribute>() is { ServiceType: null })
            {
                services.Add(new ServiceDescriptor(implementationType, implementationType, lifeTime));
                return;
            }

            // Otherwise the class is registered under the declared service type, and
            // StrictServiceDescriptor throws if it cannot serve it. For example,
            // [Transient(typeof(IInternetConnectionService))] on InternetConnectionService yields
            // a transient IInternetConnectionService.
            services.Add(new StrictServiceDescriptor(type.GetCustomAttribute<TAttribute>().ServiceType,
                implementationType, lifeTime));
        }

        public static IServiceCollection AddHostedServices(this IServiceCollection services)
        {
            foreach (var type in EnumerateTypes(type =>
                type.IsClass && !type.IsAbstract && type.ImplementedInterfaces.Contains(typeof(IHostedService))))
            {
                // Each match is added as an IHostedService singleton. ImplementedInterfaces
                // includes interfaces inherited from base classes, so indirect implementers are
                // found too.
                services.AddSingleton(typeof(IHostedService), type.AsType());
            }

            return services;
        }


        public static IServiceCollection AddMediatRHandlers(this IServiceCollection services)
        {
            foreach (var type in EnumerateTypes(type => type.IsClass && !type.IsAbstract))
            {
                // Each closed IRequestHandler<,> or INotificationHandler<> a class implements gets
                // its own transient registration, so one class handling three notification types
                // is registered three times.
                foreach (var handlerType in type.ImplementedInterfaces.Where(IsMediatRHandler))
                {
                    services.AddTransient(handlerType, type.AsType());
                }
            }

            return services;
        }

        /// <summary>
        /// Types of the assembly that can be loaded: where WPF is missing the window's types can't
        /// </summary>
        public static IEnumerable<TypeInfo> GetLoadableTypes(this Assembly assembly)
        {
            try
            {
                // ToList forces enumeration inside the try, so a ReflectionTypeLoadException
                // surfaces here rather than later in a caller's loop.
                return assembly.DefinedTypes.ToList();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Falls back to the types that did load. Slots for types that failed are null in
                // the exception's array and are dropped.
                return e.Types.Where(x => x != null).Select(x => x.GetTypeInfo()).ToList();
            }
        }

        /// <summary>
        /// Scans only the assembly containing this code, not the assemblies it references.
        /// </summary>
        private static IEnumerable<TypeInfo> EnumerateTypes(Func<TypeInfo, bool> predicate)
            => Assembly.GetExecutingAssembly().GetLoadableTypes().Where(predicate);

        private static bool IsMediatRHandler(Type type) => type.IsGenericType &&
            (type.GetGenericTypeDefinition() == typeof(IRequestHandler<,>) ||
             type.GetGenericTypeDefinition() == typeof(INotificationHandler<>));

        /// <summary>
        /// Compares generic type definitions, so this can succeed only when serviceType is an open
        /// generic interface definition.
        /// </summary>
        private static bool IsGenericInterfaceFrom(this Type serviceType, Type implementationType) =>
            implementationType.GetInterfaces()
                .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == serviceType);
    }
}
