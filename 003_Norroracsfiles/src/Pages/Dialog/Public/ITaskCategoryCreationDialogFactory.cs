/*
 * Factory contract whose single method returns a TaskCategoryCreationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskCategoryCreationDialogFactory
    {
        TaskCategoryCreationDialogViewModel CreateTaskCategoryCreationDialogViewModel();
    }
}
