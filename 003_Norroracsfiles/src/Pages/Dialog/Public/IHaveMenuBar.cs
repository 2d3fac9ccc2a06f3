/*
 * Commands a menu bar can invoke: settings, exit, about and help.
 */
namespace NorroRa.Pages
{
    public interface IHaveMenuBar
    {
        void OpenSettings();
        void ExitApplication();
        void OpenAbout();
        void OpenBrowserNorroraHelp();
    }
}
