/*
 * Factory contract whose single method returns a TaskHolderViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskHolderFactory
    {
        TaskHolderViewModel CreateTaskHolder();
    }
}
