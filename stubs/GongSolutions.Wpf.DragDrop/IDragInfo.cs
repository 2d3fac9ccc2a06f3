// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>What is being dragged and from where.</summary>
    public interface IDragInfo
    {
        /// <summary>The data item of the container the drag started on.</summary>
        object SourceItem { get; }

        /// <summary>The item container the drag started on.</summary>
        UIElement VisualSourceItem { get; }

        /// <summary>The pointer's position inside <see cref="VisualSourceItem"/> when the button was pressed.</summary>
        Point PositionInDraggedItem { get; }

        /// <summary>The collection holding <see cref="SourceItem"/>.</summary>
        IEnumerable SourceCollection { get; }

        /// <summary>The data handed to the drag operation (set by the drag handler).</summary>
        object Data { get; set; }

        /// <summary>The effects the drag allows (set by the drag handler).</summary>
        DragDropEffects Effects { get; set; }
    }
}
