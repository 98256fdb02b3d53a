/*
 * Request body for removing a waiter's check-in. The waiter's PIN is required.
 */
using System.ComponentModel.DataAnnotations;

namespace FensaRix.SelfHosting.WebApi.Dtos.Requests;

public record UncheckinRequestDto(
    [Required] string WaiterPin);
