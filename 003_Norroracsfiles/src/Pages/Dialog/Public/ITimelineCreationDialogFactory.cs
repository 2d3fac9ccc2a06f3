/*
 * Factory contract whose single method returns a TimelineCreationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITimelineCreationDialogFactory
    {
        TimelineCreationDialogViewModel CreateTimelineCreationDialogViewModel();
    }
}
