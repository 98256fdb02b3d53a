/*
 * Marker attribute with no members of its own; both constructors only forward an optional service
 * type to ServiceLifeTimeAttribute.
 */
using System;

namespace FensaRix.Infrastructure.Services.Attributes
{
    public class TransientAttribute : ServiceLifeTimeAttribute
    {
        /// <inheritdoc />
        public TransientAttribute()
        { }

        /// <inheritdoc />
        public TransientAttribute(Type serviceType) : base(serviceType) { }
    }
}
