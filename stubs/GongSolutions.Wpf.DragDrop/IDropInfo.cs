// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Where a drag is over a drop target, and what the drop handler makes of it.</summary>
    public interface IDropInfo
    {
        /// <summary>The drag started in this application, or null for data from outside.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>The data item under the pointer, or null.</summary>
        object TargetItem { get; }

        /// <summary>The item container under the pointer, or null.</summary>
        UIElement VisualTargetItem { get; }

        RelativeInsertPosition InsertPosition { get; }

        /// <summary>The collection the target item belongs to (or the drop target's own items).</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>Index in the items as shown where a dropped item goes.</summary>
        int InsertIndex { get; }

        /// <summary>The same index in <see cref="TargetCollection"/> itself, ignoring filtering and sorting.</summary>
        int UnfilteredInsertIndex { get; }

        bool IsSameDragDropContextAsSource { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>A <see cref="GongSolutions.Wpf.DragDrop.DropTargetAdorner"/> type to show, or null for none.</summary>
        Type DropTargetAdorner { get; set; }
    }
}
