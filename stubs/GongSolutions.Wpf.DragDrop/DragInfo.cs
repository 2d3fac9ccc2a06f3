// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        internal DragInfo(ItemsControl visualSource, UIElement container, MouseButtonEventArgs e)
        {
            VisualSource = visualSource;
            VisualSourceItem = container;
            PositionInDraggedItem = e.GetPosition(container);
            DragStartPosition = e.GetPosition(visualSource);
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            SourceItem = ItemContainers.ItemOf(owner, container);
            SourceCollection = ItemContainers.CollectionOf(owner);
        }

        public object SourceItem { get; private set; }

        public UIElement VisualSourceItem { get; private set; }

        public Point PositionInDraggedItem { get; private set; }

        public IEnumerable SourceCollection { get; private set; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>The items control the drag started from.</summary>
        public ItemsControl VisualSource { get; private set; }

        internal Point DragStartPosition { get; private set; }
    }
}
