/*
 * Exception for a non-success HTTP answer that keeps the response body and status code beside the
 * message. It implements neither the business nor the network marker interface.
 */
using System;
using System.Net;

namespace FensaRix.Application.Api.Exceptions;

public class NotSuccessStatusCodeException : Exception
{
    public string Content { get; }
    public HttpStatusCode StatusCode { get; }

    public NotSuccessStatusCodeException(string message, string content, HttpStatusCode statusCode) : base(message)
    {
        Content = content;
        StatusCode = statusCode;
    }
}
