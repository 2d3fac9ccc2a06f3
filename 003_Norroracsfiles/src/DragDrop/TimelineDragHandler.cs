using GongSolutions.Wpf.DragDrop;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
    /// <summary>
    /// This class is assigned to the DragHandler property of the
    /// Timeline list control and handles implementing the logic
    /// to determine if and when a drag is initiated.
    /// </summary>
    public class TimelineDragHandler : DefaultDragHandler
    {

        /// <summary>
        /// Determines if and when a drag should be initiated. In this
        /// case, section-level elements are not draggable.
        /// </summary>
        /// <param name="dragInfo">Drag details object defining where in a list item a mouse
        /// button was pressed</param>
        /// <returns>False if the element being clicked on is a timeline section, true if the element
        /// is any other element</returns>
        public override bool CanStartDrag(IDragInfo dragInfo)
        {
            var item = dragInfo.SourceItem;
            TimelineElementViewModel sourceElement = item as TimelineElementViewModel;
            if (sourceElement != null)
            {
                if (sourceElement is TimelineElementViewModel)
                {
                    // The drag starts only when the press lies within the element's rendered
                    // height. A Y offset beyond that height returns false.
                    if (dragInfo.PositionInDraggedItem.Y <= dragInfo.VisualSourceItem.RenderSize.Height)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Source items that are not TimelineElementViewModel, and a null source item, are
            // always draggable.
            return true;
        }
    }
}
