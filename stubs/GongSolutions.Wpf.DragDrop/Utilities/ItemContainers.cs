// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    /// <summary>Finds item containers of an items control and what they hold.</summary>
    internal static class ItemContainers
    {
        /// <summary>
        /// The nearest item container at or above <paramref name="start"/> that belongs to
        /// <paramref name="itemsControl"/> (for a tree view: any of its tree view items).
        /// </summary>
        public static UIElement Find(ItemsControl itemsControl, object start)
        {
            DependencyObject current = start as DependencyObject;
            while (current != null && current != itemsControl)
            {
                if (current is UIElement element)
                {
                    ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(element);
                    if (owner == itemsControl || (itemsControl is TreeView && element is TreeViewItem && owner != null))
                    {
                        return element;
                    }
                }
                current = ParentOf(current);
            }
            return null;
        }

        /// <summary>True when <paramref name="start"/> is in a text box, a scroll bar or a tree view item's expander.</summary>
        public static bool IsOnEditorOrExpander(ItemsControl itemsControl, object start)
        {
            DependencyObject current = start as DependencyObject;
            while (current != null && current != itemsControl)
            {
                if (current is TextBoxBase || current is ScrollBar ||
                    (current is ToggleButton toggle && toggle.TemplatedParent is TreeViewItem))
                {
                    return true;
                }
                current = ParentOf(current);
            }
            return false;
        }

        public static object ItemOf(ItemsControl owner, UIElement container)
        {
            if (owner != null)
            {
                object item = owner.ItemContainerGenerator.ItemFromContainer(container);
                if (item != DependencyProperty.UnsetValue)
                {
                    return item;
                }
            }
            return container is FrameworkElement fe ? fe.DataContext : null;
        }

        public static IEnumerable CollectionOf(ItemsControl owner)
        {
            if (owner == null)
            {
                return null;
            }
            return owner.ItemsSource ?? owner.Items;
        }

        /// <summary>True when the panel holding <paramref name="container"/> lays items out left to right.</summary>
        public static bool IsHorizontal(UIElement container)
        {
            DependencyObject panel = VisualTreeHelper.GetParent(container);
            return panel is StackPanel stackPanel && stackPanel.Orientation == Orientation.Horizontal;
        }

        private static DependencyObject ParentOf(DependencyObject child)
        {
            if (child is Visual || child is Visual3D)
            {
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            }
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
