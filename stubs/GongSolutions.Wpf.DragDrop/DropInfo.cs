// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Fills only the members below; the library's DropInfo also reports values such as
    /// DropPosition, KeyStates and TargetScrollViewer.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        /// <summary>Share of an item's height (or width) at each end that counts as before/after it.</summary>
        private const double EdgeShare = 0.25;

        internal DropInfo(ItemsControl visualTarget, DragEventArgs e, IDragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
            // Any drag started by the library's own drag source counts as the same context here;
            // the library instead compares the DragDropContext attached values of source and
            // target.
            IsSameDragDropContextAsSource = dragInfo != null;
            Effects = DragDropEffects.None;

            UIElement container = ItemContainers.Find(visualTarget, e.OriginalSource);
            if (container == null)
            {
                // Not over an item: a drop appends to the target's own items.
                TargetCollection = ItemContainers.CollectionOf(visualTarget);
                InsertIndex = visualTarget.Items.Count;
                IList list = TypeUtilities.TryGetList(TargetCollection);
                UnfilteredInsertIndex = list != null ? list.Count : InsertIndex;
                return;
            }

            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            VisualTargetItem = container;
            TargetItem = ItemContainers.ItemOf(owner, container);
            TargetCollection = ItemContainers.CollectionOf(owner);
            IsHorizontal = ItemContainers.IsHorizontal(container);

            Point position = e.GetPosition(container);
            double offset = IsHorizontal ? position.X : position.Y;
            double length = container is TreeViewItem treeViewItem
                ? treeViewItem.GetHeaderSize().Height
                : (IsHorizontal ? container.RenderSize.Width : container.RenderSize.Height);
            bool after = offset > length / 2;
            InsertPosition = after ? RelativeInsertPosition.AfterTargetItem : RelativeInsertPosition.BeforeTargetItem;
            if (offset > length * EdgeShare && offset < length * (1 - EdgeShare))
            {
                InsertPosition |= RelativeInsertPosition.TargetItemCenter;
            }

            int index = owner.ItemContainerGenerator.IndexFromContainer(container);
            if (index < 0)
            {
                index = owner.Items.IndexOf(TargetItem);
            }
            IList unfiltered = TypeUtilities.TryGetList(TargetCollection);
            int unfilteredIndex = unfiltered != null ? unfiltered.IndexOf(TargetItem) : index;
            if (unfilteredIndex < 0)
            {
                unfilteredIndex = index;
            }
            InsertIndex = after ? index + 1 : index;
            UnfilteredInsertIndex = after ? unfilteredIndex + 1 : unfilteredIndex;
        }

        public IDragInfo DragInfo { get; private set; }

        public object TargetItem { get; private set; }

        public UIElement VisualTargetItem { get; private set; }

        public RelativeInsertPosition InsertPosition { get; private set; }

        public IEnumerable TargetCollection { get; private set; }

        public int InsertIndex { get; private set; }

        public int UnfilteredInsertIndex { get; private set; }

        public bool IsSameDragDropContextAsSource { get; private set; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }

        /// <summary>The items control that is the drop target.</summary>
        public ItemsControl VisualTarget { get; private set; }

        internal bool IsHorizontal { get; private set; }
    }
}
