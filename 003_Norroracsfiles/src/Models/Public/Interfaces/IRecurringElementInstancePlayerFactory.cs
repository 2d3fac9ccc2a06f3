/*
 * Factory contract whose single method returns a RecurringElementInstancePlayer instance.
 */
namespace NorroRa.Models
{
    public interface IRecurringElementInstancePlayerFactory
    {
        RecurringElementInstancePlayer CreateRecurringElementInstancePlayer();
    }
}
