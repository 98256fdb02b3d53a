/*
 * Marker attribute that adds nothing to ServiceLifeTimeAttribute; its constructors only forward an
 * optional service type to the base.
 */
using System;

namespace FensaRix.Infrastructure.Services.Attributes
{
    public class ScopedAttribute : ServiceLifeTimeAttribute
    {
        /// <inheritdoc />
        public ScopedAttribute() { }

        /// <inheritdoc />
        public ScopedAttribute(Type serviceType) : base(serviceType) { }
    }
}
