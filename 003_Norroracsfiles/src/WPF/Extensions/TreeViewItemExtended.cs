/*
 * A TreeViewItem that wraps its children in the same type. When a child is removed, it moves
 * keyboard focus to the nearest remaining sibling. If the removed child was last, GetLastChild
 * descends into that sibling's expanded subtree. Right mouse presses give the item focus, and
 * TreeViewExtended uses GetLastChild in the same way at root level.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections.Specialized;

namespace NorroRa.WPF.Extensions
{
    public class TreeViewItemExtended : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemExtended();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemExtended;
        }
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Adds are ignored here: focus does not change and base handling is not run.
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (this.HasItems)
                    {
                        // Same clamping as the tree. Removing index 0 from five children leaves
                        // four, which gives index 0, so the new first child gets focus directly.
                        var nextItemIndex = Math.Min(Math.Max(0, e.OldStartingIndex), this.Items.Count - 1);
                        var nextItem = this.ItemContainerGenerator.ContainerFromIndex(nextItemIndex) as TreeViewItemExtended;
                        if (nextItem != null)
                        {
                            if (nextItemIndex < e.OldStartingIndex)
                            {
                                GetLastChild(nextItem).Focus();
                            }
                            else
                            {
                                nextItem.Focus();
                            }
                        }
                    }
                    else
                    {
                        base.OnItemsChanged(e);
                    }
                    break;
                default:
                    base.OnItemsChanged(e);
                    break;
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
        }

        /// <summary>
        /// Base is not called, so both the press and the release only move focus to this item.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            this.Focus();
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Starting at item, takes the last child's container at each expanded level and returns
        /// the deepest one reached. A collapsed or childless item is returned as is, and null input
        /// returns null.
        /// </summary>
        public static TreeViewItemExtended GetLastChild(TreeViewItemExtended item)
        {
            if (item == null) return null;
            var current = item;
            while (current.Items.Count > 0 && current.IsExpanded)
            {
                var lastChild = current.ItemContainerGenerator.ContainerFromIndex(current.Items.Count - 1) as TreeViewItemExtended;
                // The walk stops at the last level whose container has been generated and is a
                // TreeViewItemExtended.
                if (lastChild == null)
                    break;
                current = lastChild;
            }
            return current;
        }
    }
}
