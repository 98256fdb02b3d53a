using Microsoft.Extensions.Logging;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Enums;
using Resto.Front.Api.Data.Organization;

namespace FensaRix.Domain.Entities.PluginRegistration;

/// <summary>
/// Информация о токене плагина
/// </summary>
public abstract class PluginToken
{
    protected abstract ILogger Logger { get; }

    public abstract OrderServiceTypes OrderServiceType { get; }
    
    /// <summary>
    /// Название организации для регистрации
    /// </summary>
    public abstract string RegisterOrganizationName { get; }

    /// <summary>
    /// A null or whitespace-only value counts as missing, as seen in IsConfigTokenHasValue.
    /// </summary>
    public abstract string ConfigToken { get; }

    public abstract void OnRegistrationFailed();

    protected PluginToken(ITerminalsGroup terminalsGroup)
    {
        TerminalsGroup = terminalsGroup;
    }

    /// <summary>
    /// Результат регистрации
    /// </summary>
    public DefaultResponse RegistrationResult { get; set; }

    /// <summary>
    /// Записано ли значение в конфиге
    /// </summary>
    public bool IsConfigTokenHasValue => !string.IsNullOrWhiteSpace(ConfigToken);

    /// <summary>
    /// Зарегистрировался ли токен
    /// </summary>
    private bool IsRegistrationResultSuccess
        => RegistrationResult?.Status is ResponseStatus.Success;

    /// <summary>
    /// Организация
    /// </summary>
    public ITerminalsGroup TerminalsGroup { get; }

    /// <summary>
    /// Логика не отрегистрированное значение из конфига
    /// </summary>
    public virtual void PerformNoConfigValueAction()
    {
        // Resetting to null makes ValidateRegistration treat registration as never attempted, so
        // OnRegistrationFailed is not called for a missing token.
        RegistrationResult = null;
        
        LogEmptyConfigValue();
    }

    /// <summary>
    /// Вывести в лог сообщение при пустом значении токена из конфигурационного файла
    /// </summary>
    private void LogEmptyConfigValue()
    {
        Logger.LogWarning("{OrderServiceType} token is empty in config file", OrderServiceType);
    }

    public void ValidateRegistration()
    {
        // если значение пустое, то регистрация не проходила, поэтому нет смысла сравнивать результат с успехом
        if (IsRegistrationResultSuccess || RegistrationResult == null)
        {
            return;
        }
        
        // This is reached only when a result exists and its status is not Success.
        Logger.LogWarning("{OrderServiceType} token cannot be registered.\nReason: {RegistrationResult}", OrderServiceType, RegistrationResult);
        // The failure hook runs after the warning is logged.
        OnRegistrationFailed();
    }
}
