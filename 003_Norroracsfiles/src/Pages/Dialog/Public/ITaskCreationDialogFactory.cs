/*
 * Factory contract whose single method returns a TaskCreationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskCreationDialogFactory
    {
        TaskCreationDialogViewModel CreateTaskCreationDialog();
    }
}
