/*
 * Response item describing one client wallet by id, name and balance.
 */
using System;

namespace FensaRix.SelfHosting.WebApi.Dtos.Responses;

public record ClientWallet(
    Guid id,
    string name,
    decimal balance);
