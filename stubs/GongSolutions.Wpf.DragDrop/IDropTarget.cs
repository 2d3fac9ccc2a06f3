// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Judges a drag over a drop target and carries out the drop.</summary>
    public interface IDropTarget
    {
        /// <summary>Sets <see cref="IDropInfo.Effects"/> and <see cref="IDropInfo.DropTargetAdorner"/>.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
