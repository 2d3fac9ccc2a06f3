/*
 * Factory contract whose single method returns a ProfileViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IProfileFactory
    {
        ProfileViewModel CreateProfileViewModel();
    }
}
