/*
 * Read-only guest record of personal, contact and discount-card data, the input taken by five of
 * the six client service methods; only Birthday is nullable.
 */
using System;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Services.Client;

public interface IClientInfo
{
    string FirstName { get; }
    string LastName { get; }
    string Patronymic { get; }
    string FullName { get; }
    string Phone { get; }
    string CardNumber { get; }
    Guid DiscountId { get; }
    DateTime? Birthday { get; }
    string Email { get; }
    Gender Gender { get; }
}
