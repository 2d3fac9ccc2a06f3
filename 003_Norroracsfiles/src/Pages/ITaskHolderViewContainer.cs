namespace NorroRa.Pages
{
    /// <summary>
    /// Marks a view that shows a container of task holders.
    /// </summary>
    public interface ITaskHolderViewContainer
    {
    }
}
