/*
 * Drag source handler whose CanStartDrag returns true for every item, keeping all other
 * DefaultDragHandler behaviour.
 */
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
  public class TreeDragHandler : DefaultDragHandler
  {
    public override bool CanStartDrag(IDragInfo dragInfo)
    {
      var dragTarget = dragInfo.SourceItem as TaskCategoryLabelViewModel;
      return true;
    }
  }
}
