/*
 * Request body for a check-in, carrying a single string, Value, marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace FensaRix.SelfHosting.WebApi.Dtos.Requests;

public record CheckinRequestDto(
    [Required] string Value);
