/*
 * Factory contract whose single method returns a SubWindowViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ISubWindowFactory
    {
        SubWindowViewModel CreateSubWindow();
    }
}
