/*
 * Pairs a discount's id with its display name.
 */
using System;

namespace FensaRix.Domain.Entities;

public class Discount
{
    public Guid DiscountId { get; set; }
    public string DiscountName { get; set; }
}
