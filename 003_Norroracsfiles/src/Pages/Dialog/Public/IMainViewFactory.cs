/*
 * Factory contract whose single method returns a MainViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IMainViewFactory
    {
        MainViewModel CreateMainView();
    }
}
