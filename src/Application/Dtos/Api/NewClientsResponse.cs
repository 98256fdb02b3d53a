/*
 * Response payload carrying an array of FensaRixClient entries.
 */
using FensaRix.Domain.Entities;

namespace FensaRix.Application.Dtos.Api;

public record NewClientsResponse(FensaRixClient[] Clients);
