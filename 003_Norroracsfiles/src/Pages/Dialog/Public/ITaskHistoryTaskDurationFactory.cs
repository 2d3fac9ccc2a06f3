/*
 * Factory contract whose CreateHistory method returns a TaskDurationSectionViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskHistoryTaskDurationFactory
    {
        TaskDurationSectionViewModel CreateHistory();
    }
}
