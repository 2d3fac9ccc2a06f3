/*
 * Factory contract whose single method returns a GlobalSettingsViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IGlobalSettingsScreenFactory
    {
        GlobalSettingsViewModel CreateGlobalSettings();
    }
}
