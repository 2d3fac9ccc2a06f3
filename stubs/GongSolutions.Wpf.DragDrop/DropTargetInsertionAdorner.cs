// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Draws a line where a dropped item would be inserted: before or after the target item.</summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        /// <summary>
        /// Draws only the line; the library's insertion adorner also draws a small triangle at each
        /// end of it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            UIElement target = DropInfo != null ? DropInfo.VisualTargetItem : null;
            if (target == null)
            {
                return;
            }
            double height = target is TreeViewItem treeViewItem ? treeViewItem.GetHeaderSize().Height : target.RenderSize.Height;
            Size size = new Size(target.RenderSize.Width, height);
            Point origin = target.TranslatePoint(new Point(), AdornedElement);
            bool after = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem);

            Point start;
            Point end;
            if (DropInfo.IsHorizontal)
            {
                double x = after ? origin.X + size.Width : origin.X;
                start = new Point(x, origin.Y);
                end = new Point(x, origin.Y + size.Height);
            }
            else
            {
                double y = after ? origin.Y + size.Height : origin.Y;
                start = new Point(origin.X, y);
                end = new Point(origin.X + size.Width, y);
            }
            drawingContext.DrawLine(Pen, start, end);
        }
    }
}
