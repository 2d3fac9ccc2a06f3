/*
 * Factory contract whose single method returns a RecurringElementPlayer instance.
 */
namespace NorroRa.Models
{
    public interface IRecurringElementPlayerFactory
    {
        RecurringElementPlayer CreateRecurringElementPlayer();
    }
}
