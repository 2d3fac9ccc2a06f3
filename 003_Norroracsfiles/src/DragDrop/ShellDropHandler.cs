/*
 * Drop target that accepts nothing: DragOver sets no effect or adorner, Drop does nothing, and
 * CanAcceptData returns false.
 */
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NorroRa.Pages;

namespace NorroRa.DragDrop
{
  public class ShellDropHandler : IDropTarget
  {
    public virtual void DragOver(IDropInfo dropInfo)
    {
    }
    public virtual void Drop(IDropInfo dropInfo)
    {
    }

    public static bool CanAcceptData(IDropInfo dropInfo)
    {
      return false;
    }
  }
}
