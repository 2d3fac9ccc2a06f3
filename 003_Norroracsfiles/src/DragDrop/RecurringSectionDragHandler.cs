using GongSolutions.Wpf.DragDrop;
using System.Windows.Controls;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
    /// <summary>
    /// This class is assigned to the DragHandler property of the
    /// Recurring Task Section list control and handles implementing
    /// the logic to determine if and when a drag is initiated.
    /// </summary>
    public class RecurringSectionDragHandler : DefaultDragHandler
    {
        /// <summary>
        /// Determines if and when a drag should be initiated. In this
        /// case, section-level elements are not draggable.
        /// </summary>
        /// <param name="dragInfo">Drag details object defining where in a list item a mouse
        /// button was pressed</param>
        /// <returns>False if the element being clicked on is a recurring element section,
        /// true if the element is some other element at some list depth.</returns>
        public override bool CanStartDrag(IDragInfo dragInfo)
        {
            var item = dragInfo.SourceItem;
            RecurringElementViewModel sourceElement = item as RecurringElementViewModel;
            if (sourceElement != null)
            {
                if (sourceElement is RecurringElementViewModel)
                {
                    // A press whose Y offset is at or below the item's rendered height starts a
                    // drag. A press lower than that height is refused.
                    if (dragInfo.PositionInDraggedItem.Y <= dragInfo.VisualSourceItem.RenderSize.Height)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Any source item that is not a RecurringElementViewModel, a null one included, may
            // always be dragged.
            return true;
        }
    }
}
