/*
 * Factory contract whose single method returns a TaskHolderPlayer instance.
 */
namespace NorroRa.Models
{
    public interface ITaskHolderPlayerFactory
    {
        TaskHolderPlayer CreateTaskHolderPlayer();
    }
}
