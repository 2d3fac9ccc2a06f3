// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Base of the marks drawn over a drop target during a drag. Subclasses need a constructor
    /// taking (UIElement adornedElement, DropInfo dropInfo): the drop target creates them so.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        private static readonly Pen DefaultPen = CreateDefaultPen();

        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            Pen = DefaultPen;
            IsHitTestVisible = false;
            AllowDrop = false;
            SnapsToDevicePixels = true;
        }

        public DropInfo DropInfo { get; private set; }

        /// <summary>The pen the mark is drawn with.</summary>
        public Pen Pen { get; set; }

        private static Pen CreateDefaultPen()
        {
            Pen pen = new Pen(Brushes.DimGray, 2);
            pen.Freeze();
            return pen;
        }
    }
}
