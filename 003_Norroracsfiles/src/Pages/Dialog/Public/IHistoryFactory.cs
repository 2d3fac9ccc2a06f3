/*
 * Factory contract whose single method returns a TaskHistoryViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IHistoryFactory
    {
        TaskHistoryViewModel CreateHistory();
    }
}
