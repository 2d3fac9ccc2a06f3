/*
 * Factory contract whose single method returns a ProfileCreationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IProfileCreationDialogFactory
    {
        ProfileCreationDialogViewModel CreateProfileCreationDialogViewModel();
    }
}
