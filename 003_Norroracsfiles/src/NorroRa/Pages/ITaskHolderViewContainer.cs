namespace NorroRa.Pages
{
    /// <summary>
    /// Marks a view that shows a container of task holders (a timeline element or a recurring element),
    /// so that code walking the visual tree can tell such a view apart from the views around it.
    /// </summary>
    public interface ITaskHolderViewContainer
    {
    }
}
