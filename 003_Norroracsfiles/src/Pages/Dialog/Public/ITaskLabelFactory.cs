/*
 * Factory contract whose single method returns a TaskLabelViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITaskLabelFactory
    {
        TaskLabelViewModel CreateTaskLabel();
    }
}
