/*
 * Factory contract whose single method returns a TaskCategoryLabelViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskCategoryLabelFactory
    {
        TaskCategoryLabelViewModel CreateTaskCategoryLabel();
    }
}
