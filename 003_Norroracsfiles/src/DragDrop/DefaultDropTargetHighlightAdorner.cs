/*
 * Draws an outline around the item under the pointer during a drag, using the adorner's pen. For a
 * tree view item that has visual children, the outline covers only the header row, widened to the
 * item's descendant bounds. Any other element, or a case that leaves the rectangle empty, is
 * outlined at its full render size.
 */
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Linq;

namespace NorroRa.DragDrop
{
  internal class DefaultDropTargetHighlightAdorner : DropTargetAdorner
  {
    public DefaultDropTargetHighlightAdorner(UIElement adornedElement, GongSolutions.Wpf.DragDrop.DropInfo dropInfo) :
      base(adornedElement, dropInfo)
    { 

    }
    protected override void OnRender(DrawingContext drawingContext)
    {
      UIElement element = this.DropInfo.VisualTargetItem;
      if (element != null)
      {
        Rect rect = Rect.Empty;
        if (element is System.Windows.Controls.TreeViewItem item &&
            System.Windows.Media.VisualTreeHelper.GetChildrenCount(item) > 0)
        {
          Rect descendantBounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(item);
          Point point = item.TranslatePoint(new Point(), base.AdornedElement);
          Rect itemRect = new Rect(point, item.RenderSize);
          descendantBounds.Union(itemRect);
          // The point moves one unit right and the width loses one more unit, so the outline sits
          // inside the union bounds. The height comes from GetHeaderSize, which keeps expanded
          // child rows out of the outline.
          point.Offset(1.0, 0.0);
          rect = new Rect(point, new Size(descendantBounds.Width - point.X - 1.0, item.GetHeaderSize().Height));
        }
        // Non-tree elements and tree items with no visual children reach this fallback with
        // Rect.Empty.
        if (rect.IsEmpty)
        {
          rect = new Rect(element.TranslatePoint(new Point(), base.AdornedElement), element.RenderSize);
        }
        drawingContext.DrawRectangle(null, this.Pen, rect);
      }
    }
  }
}
