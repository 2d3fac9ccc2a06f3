/*
 * Handles drags onto a timeline section. DragOver chooses the drag effect and adorner from the
 * dragged item's type and the insert position. Drop turns the result into calls on the section
 * view model supplied at construction. Task labels, category labels and task holders become a new
 * timeline element when dropped between items, or join an existing element when dropped on its
 * center; timeline elements are reordered. CanAcceptData gates only DragOver, so Drop repeats its
 * own null and type tests.
 */
using System;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
  public class TimelineDropHandler : IDropTarget
  {
    /// <summary>
    /// Set once by the constructor. Drop acts only when this is a TimelineSectionViewModel; for any
    /// other value, every drop is ignored.
    /// </summary>
    private object DropTargetVM;

    public TimelineDropHandler(object dropTargetViewModel)
    {
      DropTargetVM = dropTargetViewModel;
    }
    
    public virtual void DragOver(IDropInfo dropInfo)
    {
      // When CanAcceptData refuses, nothing is set here.
      if (CanAcceptData(dropInfo))
      {
        var o = dropInfo.DragInfo.SourceItem;

        if ((o is TaskLabelViewModel) || (o is TaskCategoryLabelViewModel))
        {
          // A center drop means joining the target element and is shown with the highlight. A drop
          // elsewhere means inserting a new element between items and is shown with the insertion
          // line.
          var insertAsChild =
              dropInfo.InsertPosition.HasFlag(
                  RelativeInsertPosition.TargetItemCenter);
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.DropTargetAdorner = insertAsChild
                                           ? DefaultDropTargetAdorners.Highlight
                                           : DefaultDropTargetAdorners.Insert;
        }
        else if (o is TaskHolderViewModel taskHolder)
        {
          var insertAsChild =
              dropInfo.InsertPosition.HasFlag(
                  RelativeInsertPosition.TargetItemCenter);
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.DropTargetAdorner = insertAsChild
                                           ? DefaultDropTargetAdorners.Highlight
                                           : DefaultDropTargetAdorners.Insert;

          // the task holder is being dropped onto its own timeline element
          if (dropInfo.TargetItem != null && dropInfo.TargetItem is TimelineElementViewModel target)
          {
            // A holder re-dropped on the element that already holds it is refused at the center
            // (None, no adorner). At the edges it offers Copy with the insertion line.
            if (target.TaskHolders.Contains(taskHolder))
            {
              dropInfo.Effects = insertAsChild ? DragDropEffects.None : DragDropEffects.Copy;
              dropInfo.DropTargetAdorner = insertAsChild
                                             ? null
                                             : DefaultDropTargetAdorners.Insert;
            }
          }
        }
        else if (o is TimelineElementViewModel)
        {
          // Timeline elements are only reordered, so the insertion line is shown whatever the
          // position.
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.DropTargetAdorner = DefaultDropTargetAdorners.Insert;
        }
      }
    }

    public virtual void Drop(IDropInfo dropInfo)
    {
      if (dropInfo == null || dropInfo.DragInfo == null)
        return;

      // Every branch acts only when the owner is a TimelineSectionViewModel. Source types that
      // none of the branches match fall through with no effect.
      if (dropInfo.DragInfo.SourceItem is TaskLabelViewModel source)
      {
        if (DropTargetVM is TimelineSectionViewModel tvm)
        {
          // For a drop between items, InsertIndex gives the slot for the new element.
          if (!dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
          {
            // if an item is being added as a neighbor to an existing timelineelement

            tvm.CreateTimelineElementFromTaskLabel(source, dropInfo.InsertIndex);
          }
          else // if one is being inserted as a child to an existing timelineelement
          {
            // In the upper half of the target, UnfilteredInsertIndex already equals the target's
            // own index.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
            {
              tvm.AddTaskHolderToTimelineElementFromTaskLabel(source, dropInfo.UnfilteredInsertIndex);
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
            {
              // In the lower half the index points one past the target, so subtracting one returns
              // to the element that was dropped on. Example: target at 3, lower-half drop gives 4,
              // and 4 - 1 = 3.
              tvm.AddTaskHolderToTimelineElementFromTaskLabel(source, dropInfo.UnfilteredInsertIndex - 1);
            }
          }
        }
      }
      else if (dropInfo.DragInfo.SourceItem is TaskCategoryLabelViewModel sourceC)
      { 
        if (DropTargetVM is TimelineSectionViewModel tvm)
        {
          if (!dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
          {
            // A category with no tasks creates no element between items. Center drops make no such
            // check.
            if (sourceC.taskCategory.Tasks.Count > 0)
            {
              tvm.CreateTimelineElementFromCategoryLabel(sourceC, dropInfo.InsertIndex);
            }
          }
          else 
          {
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
            {
              // Same index rule as for task labels: upper half uses the index as given, lower half
              // subtracts one.
              tvm.AddTaskHoldersToTimelineElementFromCategoryLabel(sourceC, dropInfo.UnfilteredInsertIndex);
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
            {
              tvm.AddTaskHoldersToTimelineElementFromCategoryLabel(sourceC, dropInfo.UnfilteredInsertIndex - 1);
            }
          }
        }
      }
      else if (dropInfo.DragInfo.SourceItem is TaskHolderViewModel sourceTH)
      {
        if (DropTargetVM is TimelineSectionViewModel tvm)
        {
          if (!dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
          {
            // A holder dropped between items becomes its own new element at InsertIndex.
            tvm.CreateTimelineElementFromTaskHolder(sourceTH, dropInfo.InsertIndex);
          }
          else 
          {
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
            {
              tvm.AddTaskHoldersToTimelineElementFromTaskHolder(sourceTH, dropInfo.UnfilteredInsertIndex);
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
            {
              tvm.AddTaskHoldersToTimelineElementFromTaskHolder(sourceTH, dropInfo.UnfilteredInsertIndex - 1);
            }
          }
        }
      }
      else if (dropInfo.DragInfo.SourceItem is TimelineElementViewModel timelineElementViewModel) {
        if (DropTargetVM is TimelineSectionViewModel tvm) {
          // Reordering ignores the insert position and uses the unfiltered index as given.
          tvm.MoveTimelineElement(timelineElementViewModel, dropInfo.UnfilteredInsertIndex);
        }
      }
    }

    /// <summary>
    /// Passes false to ReceiveCategoryLabel when DragOver chose the insertion line. Passes true for
    /// any other adorner, including null.
    /// </summary>
    private void DropCategoryOntoCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskCategoryLabelViewModel source)
    {
      if (source == null || target == null) return;

      if (dropInfo.DropTargetAdorner == DefaultDropTargetAdorners.Insert) {
        target.ReceiveCategoryLabel(source, false);
        return;
      }
      target.ReceiveCategoryLabel(source, true);
    }
    /// <summary>
    /// Returns without action if either label is null. Otherwise the target category receives the
    /// task label.
    /// </summary>
    private void DropTaskOntoCategory(IDropInfo dropInfo, TaskCategoryLabelViewModel target, TaskLabelViewModel source)
    {
      if (source == null || target == null) return;

      target.ReceiveTaskLabel(source);
    }

    /// <summary>
    /// Refuses a missing drag, a drag from another drag-drop context, and a drop onto the dragged
    /// item itself.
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
        // A center drop onto the same tree item that is being dragged is refused.
        if (dropInfo.VisualTargetItem is System.Windows.Controls.TreeViewItem &&
            dropInfo.VisualTargetItem == dropInfo.DragInfo.VisualSourceItem)
        {
          return false;
        }
      }

      // Within one collection, acceptance depends only on TypeUtilities.TryGetList finding a list
      // for it.
      if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
      {
        return TypeUtilities.TryGetList(dropInfo.TargetCollection) != null;
      }

      // Otherwise any non-null target collection is accepted, with no type check.
      if (dropInfo.TargetCollection == null)
        return false;

      return true;
    }

    /// <summary>
    /// Strings are IEnumerable of char, so they are wrapped like any single object: "abc" yields
    /// one item, not three.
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
    /// Starts at the ItemsControl that holds childElement as an item container, then climbs the
    /// visual tree. Returns true if parentElement is met on the way. childElement itself is never
    /// compared.
    /// </summary>
    protected static bool IsChildOf(
        UIElement childElement,
        UIElement parentElement)
    {
      var dObj = (DependencyObject)System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(childElement);

      while (dObj != null)
      {
        if (dObj == parentElement)
        {
          return true;
        }

        dObj = System.Windows.Media.VisualTreeHelper.GetParent(dObj);
      }

      return false;
    }

    /// <summary>
    /// Collects T from each IEnumerable&lt;T&gt; the target implements. Accepts the data when any T
    /// is assignable from the common base class of its items; for example, a List&lt;object&gt;
    /// target accepts any data. A target with no generic IEnumerable passes only if it is an IList
    /// or an ICollectionView.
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

      // Matches constructed IEnumerable<T> interfaces. The second parameter exists only to fit the
      // TypeFilter delegate.
      bool InterfaceFilter(System.Type t, object o)
      {
        return t.IsGenericType &&
            t.GetGenericTypeDefinition() ==
            typeof(System.Collections.Generic.IEnumerable<>);
      }
    }

  }
}
