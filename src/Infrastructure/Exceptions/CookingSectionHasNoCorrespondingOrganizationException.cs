/*
 * Exception whose message names a cooking section with no matching organization and refers the
 * user to the config file.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class CookingSectionHasNoCorrespondingOrganizationException : Exception
{
    public CookingSectionHasNoCorrespondingOrganizationException(string section) : base(
        $"Cooking section \"{section}\" has no corresponding organization. Check your config file")
    {
    }
}
