/*
 * A TreeView that wraps its root items in TreeViewItemExtended, so every level shares the same
 * remove handling and GetLastChild lookup. It also reacts to changes in its root collection by
 * moving keyboard focus: to the tree itself after an add, and to a neighbouring item after a
 * remove.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Specialized;

namespace NorroRa.WPF.Extensions
{
    public class TreeViewExtended : TreeView
    {
        /// <summary>
        /// Root items that are not already TreeViewItemExtended get wrapped in one, so the cast in
        /// the remove handler can succeed.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemExtended();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemExtended;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // When items exist, focus goes to the tree and base handling is skipped; base
                    // runs only when the collection is empty.
                    if (this.HasItems)
                    {
                        this.Focus();
                    }
                    else
                    {
                        base.OnItemsChanged(e);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (this.HasItems)
                    {
                        // Clamps the removed position into the remaining range, e.g. removing
                        // index 3 and leaving 3 items gives Min(Max(0,3), 2) = 2.
                        var nextItemIndex = Math.Min(Math.Max(0, e.OldStartingIndex), this.Items.Count - 1);
                        // Null if that container is not generated or not a TreeViewItemExtended,
                        // and then focus stays where it is.
                        var nextItem = this.ItemContainerGenerator.ContainerFromIndex(nextItemIndex) as TreeViewItemExtended;
                        if (nextItem != null)
                        {
                            // An index clamped below the removed one means the last root item was
                            // removed, so focus goes to the lowest visible row above it.
                            if (nextItemIndex < e.OldStartingIndex)
                            {
                                TreeViewItemExtended.GetLastChild(nextItem).Focus();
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
    }
}
