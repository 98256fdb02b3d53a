/*
 * An exception with a fixed message, for a client lookup that found nothing.
 */
using System;

namespace FensaRix.Domain.Services.Exceptions;

public class BrdClientNotFoundException : Exception
{
    public BrdClientNotFoundException() : base("Failed to find client in brd") { }
}
