// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Drags the item under the pointer, allowing it to be copied or moved.</summary>
    public class DefaultDragHandler : IDragSource
    {
        public virtual bool CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo != null && dragInfo.SourceItem != null;
        }

        public virtual void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.Effects = dragInfo.Data != null
                ? DragDropEffects.Copy | DragDropEffects.Move
                : DragDropEffects.None;
        }
    }
}
