/*
 * Enum with two values, Request and Response.
 */
namespace FensaRix.Application.Api.FensaRixApi
{
    public enum HttpScope
    {
        Request,
        Response
    }
}
