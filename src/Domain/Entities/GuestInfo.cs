using System;
using FensaRix.Domain.Enums;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Информация о госте
/// </summary>
public class GuestInfo
{
    /// <summary>
    /// Id клиента
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Фамилия Имя Отчество
    /// </summary>
    public string Fio => (LastName + " " + FirstName + " " + MiddleName).TrimEnd(' ');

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
    public string MiddleName { get; set; }

    /// <summary>
    /// Телефон
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    /// Штрихкод карты
    /// </summary>
    public string Barcode { get; set; }

    /// <summary>
    /// Номер карты
    /// </summary>
    public string CardNumber { get; set; }
    
    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Дата рождения
    /// </summary>
    public DateTime? Birthday { get; set; }

    /// <summary>
    /// Баланс бонусов
    /// </summary>
    public decimal BonusBalance { get; set; }

    /// <summary>
    /// Баланс депозита
    /// </summary>
    public decimal DepositBalance { get; set; }
    
    /// <summary>
    /// Уровень лояльности
    /// </summary>
    public string LoyaltyLevel { get; set; }
    
    /// <summary>
    /// Статус ответа от приложения свтора
    /// </summary>
    public ResponseStatus Status { get; set; }
    
    /// <summary>
    /// Id специальной скидки
    /// </summary>
    public Guid DiscountId { get; set; }

    /// <summary>
    /// Электронная почта
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Пол
    /// </summary>
    public Gender Sex { get; set; }
}
