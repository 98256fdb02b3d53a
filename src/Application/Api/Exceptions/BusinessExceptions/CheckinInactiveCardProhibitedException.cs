/*
 * Business exception, marked by IBusinessException, with a fixed message saying that checking in
 * an inactive card is prohibited.
 */
using System;

namespace FensaRix.Application.Api.Exceptions.BusinessExceptions;

public class CheckinInactiveCardProhibitedException : Exception, IBusinessException
{
    public CheckinInactiveCardProhibitedException() : base("Checkin of a card in inactive status is prohibited")
    {
    }
}
