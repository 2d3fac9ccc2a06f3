/*
 * Factory contract whose single method returns a TaskHistoryEntryCreationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskHistoryEntryCreationDialogFactory
    {
        TaskHistoryEntryCreationDialogViewModel CreateTaskHistoryEntryCreationDialog();
    }
}
