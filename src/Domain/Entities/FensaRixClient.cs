using System;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Entities;

/// <summary>
/// FensaRix-клиент
/// </summary>
public class FensaRixClient
{
    /// <summary>
    /// Id клиента
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Фамилия
    /// </summary>
    public string LastName { get; set; }

    /// <summary>
    /// Имя
    /// </summary>
    public string FirstName { get; set; }

    /// <summary>
    /// Отчество
    /// </summary>
    public string Patronymic { get; set; }

    /// <summary>
    /// Телефон
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    /// Номер карты
    /// </summary>
    public string CardNumber { get; set; }

    /// <summary>
    /// Id акционной скидки
    /// </summary>
    public Guid DiscountId { get; set; }

    /// <summary>
    /// Дата рождения
    /// </summary>
    public DateTime? Birthday { get; set; }

    /// <summary>
    /// Email
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Пол
    /// </summary>
    public Gender Sex { get; set; }
}
