/*
 * Factory contract whose single method returns a ProfileSelectionViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IProfileSelectionFactory
    {
        ProfileSelectionViewModel CreateProfileSelection();
    }
}
