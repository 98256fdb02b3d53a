namespace FensaRix.Application.Api.Exceptions.BusinessExceptions;

/// <summary>
/// An expected refusal of the loyalty system, not a fault of the plugin
/// </summary>
public interface IBusinessException;
