/*
 * Holds the adorner types that the drop handlers assign: a local highlight rectangle and the
 * library's insertion line.
 */
using System;

namespace NorroRa.DragDrop
{
  public class DefaultDropTargetAdorners
  {
    public static Type Highlight { get; } = typeof(DefaultDropTargetHighlightAdorner);
    public static Type Insert { get; } = typeof(GongSolutions.Wpf.DragDrop.DropTargetInsertionAdorner);
  }
}
