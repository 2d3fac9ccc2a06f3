/*
 * Decides, for the GongSolutions drag-drop library, whether a drag may start: only a task history
 * entry pressed within its rendered height can be dragged, and every other source item is refused.
 */
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using NorroRa.Pages;
using NorroRa.Pages.History;

namespace NorroRa.DragDrop
{
    public class TaskHistoryDragHandler : DefaultDragHandler
    {
        public override bool CanStartDrag(IDragInfo dragInfo)
        {
            var item = dragInfo.SourceItem;
            TaskHistoryEntryViewModel sourceEntry = item as TaskHistoryEntryViewModel;
            if (sourceEntry != null)
            {
                if (sourceEntry is TaskHistoryEntryViewModel)
                {
                    // For an item rendered 24 units high, a press at Y=10 starts a drag, while one
                    // at Y=30 does not.
                    if (dragInfo.PositionInDraggedItem.Y <= dragInfo.VisualSourceItem.RenderSize.Height)
                    {
                        return true;
                    }
                }
                return false;
            }

            // A null source item or any item that is not a history entry cannot start a drag.
            return false;
        }
    }
}
