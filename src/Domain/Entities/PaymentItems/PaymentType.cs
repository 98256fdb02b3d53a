/*
 * Immutable id-and-name pair for a payment type. Construction throws on an empty Guid or a null
 * name, so every instance has both.
 */
using System;

namespace FensaRix.Domain.Entities.PaymentItems;

public class PaymentType
{
    public Guid Id { get; }
    public string Name { get; }

    public PaymentType(Guid id, string name)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException(nameof(id));
        }
            
        Id = id;
        Name = name ?? throw new ArgumentNullException(nameof(name));
    }
}
