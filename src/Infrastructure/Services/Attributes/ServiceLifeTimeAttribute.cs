/*
 * Abstract base for marker attributes limited to classes that may carry a service type.
 * ServiceType stays null unless the typed constructor is used, and that constructor rejects null.
 */
using System;

namespace FensaRix.Infrastructure.Services.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class ServiceLifeTimeAttribute : Attribute
    {
        public Type ServiceType { get; }

        public ServiceLifeTimeAttribute() { }

        public ServiceLifeTimeAttribute(Type serviceType)
        {
            // An explicit null throws, so a null ServiceType can only come from the parameterless
            // constructor.
            ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        }
    }
}
