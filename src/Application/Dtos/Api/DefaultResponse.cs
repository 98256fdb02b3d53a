/*
 * Error envelope that CustomHttpClient deserializes from failed response bodies.
 */
using FensaRix.Domain.Enums;

namespace FensaRix.Application.Dtos.Api;

public record DefaultResponse(ResponseStatus Status, string ErrorMessage);
