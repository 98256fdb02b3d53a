/*
 * Contract that uploads the menu asynchronously.
 */
using System.Threading.Tasks;

namespace FensaRix.Domain.Services.PluginRegistration.Preparation
{
    public interface IMenuPreparation
    {
        Task UploadMenuAsync();
    }
}
