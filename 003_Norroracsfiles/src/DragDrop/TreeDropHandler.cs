/*
 * Handles drags within the category tree. DragOver and Drop act only when the target is a category
 * label and the dragged item is a category label or a task label. DragOver sets Move plus an
 * adorner, and Drop reads that adorner back to decide how a category is received, so the adorner
 * chosen while hovering steers the final drop. CanAcceptData also refuses targets nested under the
 * dragged item's container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
  public class TreeDropHandler : IDropTarget
  {
    public virtual void DragOver(IDropInfo dropInfo)
    {
      if (CanAcceptData(dropInfo))
      {
        TaskCategoryLabelViewModel targetV = dropInfo.TargetItem as TaskCategoryLabelViewModel;
        if (targetV != null)
        {
          TaskCategoryLabelViewModel sourceV = dropInfo.DragInfo.SourceItem as TaskCategoryLabelViewModel;
          if (sourceV != null)
          {
            DragCategoryOverCategory(dropInfo, targetV, sourceV);
          }
          else
          {
            TaskLabelViewModel sourceTask = dropInfo.DragInfo.SourceItem as TaskLabelViewModel;
            if (sourceTask != null) {
              DragTaskOverCategory(dropInfo, targetV, sourceTask);
            }
          }
        }
      }
    }

    private void DragCategoryOverCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskCategoryLabelViewModel source)
    {
      // A category without an ID is never offered a drop, in either role.
      if (target.taskCategory.ID == null || source.taskCategory.ID == null) return;

      // Dragging a child over its own parent is refused if the parent is itself nested. If the
      // parent is top-level, the child is refused at the parent's center, so only an edge position
      // goes on.
      if (source.ParentCategoryLabel == target) {
        if (target.ParentCategoryLabel != null) return;
        if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter)) return;
      }

      // A nested category over a top-level one shows the highlight at the center of a tree item
      // and the insertion line elsewhere. Every other pairing gets the highlight.
      if (target.taskCategory.ParentID == null && source.taskCategory.ParentID != null) {
        dropInfo.Effects = DragDropEffects.Move;
        // The nested conditional is true only for a center position over a TreeViewItem.
        var HighlightTrigger = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter)
                                ? dropInfo.VisualTargetItem is System.Windows.Controls.TreeViewItem
                                  ? true
                                  : false
                                : false;
        dropInfo.DropTargetAdorner = HighlightTrigger ? DefaultDropTargetAdorners.Highlight : DefaultDropTargetAdorners.Insert;
      }
      else {
        dropInfo.Effects = DragDropEffects.Move;
        dropInfo.DropTargetAdorner = DefaultDropTargetAdorners.Highlight;
      }

      

    }

    private void DragTaskOverCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskLabelViewModel source)
    {
      // A task over its own parent category gets no effect or adorner.
      if (source.ParentCategoryLabel == target) {
        return;
      }
      dropInfo.Effects = DragDropEffects.Move;
      dropInfo.DropTargetAdorner = DefaultDropTargetAdorners.Highlight;
    }

    public virtual void Drop(IDropInfo dropInfo)
    {
      if (dropInfo == null || dropInfo.DragInfo == null)
        return;

      // CanAcceptData is not rechecked here; the helpers guard only against null labels.
      TaskCategoryLabelViewModel targetV = dropInfo.TargetItem as TaskCategoryLabelViewModel;
      if (targetV != null)
      {
        TaskCategoryLabelViewModel sourceV = dropInfo.DragInfo.SourceItem as TaskCategoryLabelViewModel;
        if (sourceV != null)
        {
          DropCategoryOntoCategory(dropInfo, targetV, sourceV);
        }
        else
        {
          TaskLabelViewModel sourceTask = dropInfo.DragInfo.SourceItem as TaskLabelViewModel;
          if (sourceTask != null)
          {
            DropTaskOntoCategory(dropInfo, targetV, sourceTask);
          }
        }
      }
    }

    private void DropCategoryOntoCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskCategoryLabelViewModel source)
    {
      if (source == null || target == null) return;

      // The adorner left by DragCategoryOverCategory sets the flag: the insertion line gives
      // false, and the highlight or no adorner gives true.
      if (dropInfo.DropTargetAdorner == DefaultDropTargetAdorners.Insert){
        target.ReceiveCategoryLabel(source, false);
        return;
      }
      target.ReceiveCategoryLabel(source, true);
    }
    private void DropTaskOntoCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskLabelViewModel source)
    {
      if (source == null || target == null) return;

      target.ReceiveTaskLabel(source);
    }

    /// <summary>
    /// Same checks as the timeline handler, plus the ancestry test below.
    /// </summary>
    public static bool CanAcceptData(IDropInfo dropInfo)
    {
      if (dropInfo == null || dropInfo.DragInfo == null)
        return false;

      if (!dropInfo.IsSameDragDropContextAsSource)
        return false;

      if (dropInfo.DragInfo.SourceItem == dropInfo.TargetItem)
        return false;

      // can't insert as child to one of my children
      if (dropInfo.InsertPosition.HasFlag(
              RelativeInsertPosition.TargetItemCenter))
      {
        if (dropInfo.VisualTargetItem is System.Windows.Controls.TreeViewItem &&
            dropInfo.VisualTargetItem == dropInfo.DragInfo.VisualSourceItem)
        {
          return false;
        }
      }

      if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
      {
        return TypeUtilities.TryGetList(dropInfo.TargetCollection) != null;
      }

      if (dropInfo.TargetCollection == null)
        return false;

      // Refuses a target whose chain of owning ItemsControls includes the dragged item's
      // container, so a category cannot land inside its own subtree.
      if (IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Strings are kept whole and wrapped like any single object, rather than being enumerated as
    /// characters.
    /// </summary>
    public static System.Collections.IEnumerable ExtractData(object data)
    {
      if (data is System.Collections.IEnumerable &&
          !(data is string))
      {
        return (System.Collections.IEnumerable)data;
      }
      else
      {
        return Enumerable.Repeat(data, 1);
      }
    }

    /// <summary>
    /// Climbs owning ItemsControls, not the full visual tree. Example: a grandchild TreeViewItem
    /// yields its parent item, then the grandparent item, then the TreeView, and the walk stops
    /// once an element is not an item container. targetItem itself is not compared.
    /// </summary>
    protected static bool IsChildOf(
        UIElement targetItem,
        UIElement sourceItem)
    {
      for (var item = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(targetItem); item != null; item = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(item))
      {
        if (item == sourceItem)
          return true;
      }          
      return false;
    }

    /// <summary>
    /// Accepts when any IEnumerable&lt;T&gt; element type of the target is assignable from the
    /// data's common base class. Otherwise only IList or ICollectionView targets pass.
    /// </summary>
    protected static bool TestCompatibleTypes(
        System.Collections.IEnumerable target,
        object data)
    {
      var enumerableTypes =
          target.GetType().FindInterfaces(
              InterfaceFilter, null).Select(
                  i => i.GetGenericArguments().Single());

      if (enumerableTypes.Any())
      {
        var dataType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
        return enumerableTypes.Any(
            t => t.IsAssignableFrom(dataType));
      }
      else
      {
        return target is System.Collections.IList ||
            target is System.ComponentModel.ICollectionView;
      }

      // The second parameter exists only to fit the TypeFilter delegate.
      bool InterfaceFilter(System.Type t, object o)
      {
        return t.IsGenericType &&
            t.GetGenericTypeDefinition() ==
            typeof(System.Collections.Generic.IEnumerable<>);
      }
    }

  }
}
