/*
 * Contract that registers the plugin's processors.
 */
namespace FensaRix.Domain.Services.ProcessorsRegistration
{
    public interface IProcessorsRegistrationService
    {
        void RegisterProcessors();
    }
}
