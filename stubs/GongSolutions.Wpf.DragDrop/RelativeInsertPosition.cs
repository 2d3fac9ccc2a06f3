// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Where the pointer is relative to the item under it.</summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }
}
