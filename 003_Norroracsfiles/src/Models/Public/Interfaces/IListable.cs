namespace NorroRa.Models
{
    /// <summary>
    /// Only used by <see cref="Pages.TaskCategoryLabelViewModel"/>
    /// This is a leftover from the refactor from Listing of all objects as <see cref="IListable"/> objects
    /// For the base time and the purposes of this being open source, we can leave it here, but
    /// in the future the Pages.TaskCategoryLabelViewModel class
    /// can be refactored into other named objects that are shared with other items to reduce
    /// reduce overlapping/duplicate/redundant code/behavior defined seperately in different parts.
    /// </summary>
    public interface IListable
    {
        /// <summary>
        /// Implementers must make the name writable as well as readable, because the setter is part
        /// of the contract.
        /// </summary>
        string Name { get; set; }
    }
}
