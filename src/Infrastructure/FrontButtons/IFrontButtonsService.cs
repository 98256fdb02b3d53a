/*
 * Contract that creates the plugin's buttons in the front plugins menu.
 */
namespace FensaRix.Infrastructure.FrontButtons
{
    public interface IFrontButtonsService
    {
        void CreatePluginsMenuButtons();
    }
}
