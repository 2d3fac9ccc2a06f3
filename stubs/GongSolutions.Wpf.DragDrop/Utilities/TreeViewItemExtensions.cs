// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// The size of the header part of <paramref name="item"/>: its width, and the height from the
        /// item's top to the header's bottom. Without a templated header, the item's whole size.
        /// </summary>
        public static Size GetHeaderSize(this TreeViewItem item)
        {
            if (item == null)
            {
                return Size.Empty;
            }
            FrameworkElement header = item.Template != null
                ? item.Template.FindName("PART_Header", item) as FrameworkElement
                : null;
            if (header == null || !header.IsVisible)
            {
                return item.RenderSize;
            }
            Point bottom = header.TranslatePoint(new Point(0, header.ActualHeight), item);
            return new Size(header.ActualWidth, bottom.Y);
        }
    }
}
