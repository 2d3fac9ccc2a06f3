/*
 * Factory contract whose single method returns a RecurringElementViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IRecurringElementFactory
    {
        RecurringElementViewModel CreateRecurringElement();
    }
}
