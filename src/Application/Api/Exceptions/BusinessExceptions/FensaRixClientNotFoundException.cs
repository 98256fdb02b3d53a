/*
 * Business exception whose message is the translated could-not-find-guest text, followed by the
 * card or phone in parentheses.
 */
using System;
using FensaRix.Resources;

namespace FensaRix.Application.Api.Exceptions.BusinessExceptions;

public class FensaRixClientNotFoundException : Exception, IBusinessException
{
    public FensaRixClientNotFoundException(string cardOrPhone) : base($"{Translate.CouldNotFindGuest} ({cardOrPhone})")
    {
    }
}
