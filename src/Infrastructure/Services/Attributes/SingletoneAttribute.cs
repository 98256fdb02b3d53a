/*
 * Marker attribute with no members of its own; both constructors only forward an optional service
 * type to ServiceLifeTimeAttribute.
 */
using System;

namespace FensaRix.Infrastructure.Services.Attributes
{
    public class SingletoneAttribute : ServiceLifeTimeAttribute
    {
        /// <inheritdoc />
        public SingletoneAttribute() { }

        /// <inheritdoc />
        public SingletoneAttribute(Type serviceType) : base(serviceType) { }
    }
}
