/*
 * Factory contract whose single method returns an AboutDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IAboutDialogFactory
    {
        AboutDialogViewModel CreateAboutDialog();
    }
}
