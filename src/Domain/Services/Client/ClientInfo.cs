/*
 * Holds guest details as read-only values and builds them from two sources through the adapter
 * methods. The full name is derived by joining the three name parts. Callers work through
 * IClientInfo.
 */
using System;
using FensaRix.Domain.Entities;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Services.Client;

public class ClientInfo : IClientInfo
{
    public string FirstName { get; }
    public string LastName { get; }
    public string Patronymic { get; }
    /// <summary>
    /// C# joins a null part as empty, so FirstName "A", LastName "B" and a null Patronymic give "A
    /// B " trimmed to "A B". An empty first name leaves a leading space.
    /// </summary>
    public string FullName => (FirstName + " " + LastName + " " + Patronymic).TrimEnd(' ');
    public string Phone { get; }
    public string CardNumber { get; }
    public Guid DiscountId { get; }
    public DateTime? Birthday { get; }
    public string Email { get; }
    public Gender Gender { get; }

    public ClientInfo(string firstName, string lastName, string patronymic, string cardNumber, 
        string phone, Guid discountId, DateTime? birthday, string email, Gender gender)
    {
        FirstName = firstName;
        LastName = lastName;
        Patronymic = patronymic;
        CardNumber = cardNumber;
        Phone = phone;
        DiscountId = discountId;
        Birthday = birthday;
        Email = email;
        Gender = gender;
    }
}

public static class ClientInfoAdapter
{
    /// <summary>
    /// Extension form: MiddleName becomes the patronymic and Sex the gender, and the names are
    /// passed on unchanged, so they may be null.
    /// </summary>
    public static IClientInfo Convert(this GuestInfo guestInfo)
    {
        return new ClientInfo(
            firstName: guestInfo.FirstName,
            lastName: guestInfo.LastName,
            patronymic: guestInfo.MiddleName,
            cardNumber: guestInfo.CardNumber,
            phone: guestInfo.Phone,
            discountId: guestInfo.DiscountId,
            birthday: guestInfo.Birthday,
            email: guestInfo.Email,
            gender: guestInfo.Sex);
    }

    public static IClientInfo Convert(FensaRixClient fensaRixClient)
    {
        // Null or empty name parts become empty strings, so name properties built from this source
        // are never null.
        var lastName = string.IsNullOrEmpty(fensaRixClient.LastName) ?
            string.Empty :
            fensaRixClient.LastName;
        var firstName = string.IsNullOrEmpty(fensaRixClient.FirstName) ?
            string.Empty :
            fensaRixClient.FirstName;
        var patronymic = string.IsNullOrEmpty(fensaRixClient.Patronymic) ?
            string.Empty :
            fensaRixClient.Patronymic;

        return new ClientInfo(
            firstName: firstName,
            lastName: lastName,
            patronymic: patronymic,
            cardNumber: fensaRixClient.CardNumber,
            phone: fensaRixClient.Phone,
            discountId: fensaRixClient.DiscountId,
            birthday: fensaRixClient.Birthday,
            email: fensaRixClient.Email,
            gender: fensaRixClient.Sex);
    }
}
