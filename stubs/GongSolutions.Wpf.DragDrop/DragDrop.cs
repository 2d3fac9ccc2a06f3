// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Attached properties that make an items control a drag source and/or a drop target, e.g.
    /// <c>dd:DragDrop.IsDragSource="True" dd:DragDrop.DragHandler="{Binding DragHandler}"</c>.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop), new PropertyMetadata(null));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        private static readonly IDragSource FallbackDragHandler = new DefaultDragHandler();

        // Only one drag happens at a time: the pressed item, the running drag and its adorner.
        private static DragInfo pendingDrag;
        private static int pendingTimestamp;
        private static DragInfo currentDrag;
        private static Adorner currentAdorner;

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
                element.PreviewMouseMove -= OnSourceMouseMove;
                if ((bool)e.NewValue)
                {
                    element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
                    element.PreviewMouseMove += OnSourceMouseMove;
                }
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                bool on = (bool)e.NewValue;
                element.AllowDrop = on;
                element.DragEnter -= OnTargetDragOver;
                element.DragOver -= OnTargetDragOver;
                element.DragLeave -= OnTargetDragLeave;
                element.Drop -= OnTargetDrop;
                if (on)
                {
                    element.DragEnter += OnTargetDragOver;
                    element.DragOver += OnTargetDragOver;
                    element.DragLeave += OnTargetDragLeave;
                    element.Drop += OnTargetDrop;
                }
            }
        }

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press tunnels through nested drag sources: the innermost one with an item wins.
            if (e.Timestamp != pendingTimestamp)
            {
                pendingDrag = null;
                pendingTimestamp = e.Timestamp;
            }
            if (sender is ItemsControl itemsControl && e.ClickCount == 1 &&
                !Utilities.ItemContainers.IsOnEditorOrExpander(itemsControl, e.OriginalSource))
            {
                UIElement container = Utilities.ItemContainers.Find(itemsControl, e.OriginalSource);
                if (container != null)
                {
                    pendingDrag = new DragInfo(itemsControl, container, e);
                }
            }
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo dragInfo = pendingDrag;
            if (dragInfo == null || dragInfo.VisualSource != sender || currentDrag != null)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                pendingDrag = null;
                return;
            }
            Vector moved = e.GetPosition(dragInfo.VisualSource) - dragInfo.DragStartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pendingDrag = null;
            IDragSource handler = GetDragHandler(dragInfo.VisualSource) ?? FallbackDragHandler;
            if (!handler.CanStartDrag(dragInfo))
            {
                return;
            }
            handler.StartDrag(dragInfo);
            if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            currentDrag = dragInfo;
            try
            {
                // No adorner showing the dragged item follows the pointer in this stub, while the
                // library can draw one, for example from its DragAdornerTemplate.
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, dragInfo.Data, dragInfo.Effects);
            }
            finally
            {
                currentDrag = null;
                RemoveAdorner();
            }
            e.Handled = true;
        }

        private static void OnTargetDragOver(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            DropInfo dropInfo = Evaluate(sender, e);
            if (dropInfo == null)
            {
                return;
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
            ShowAdorner(dropInfo);
        }

        private static void OnTargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void OnTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            DropInfo dropInfo = Evaluate(sender, e);
            if (dropInfo == null)
            {
                return;
            }
            if (dropInfo.Effects != DragDropEffects.None)
            {
                GetDropHandler((UIElement)sender).Drop(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>Builds the drop info for the pointer's place and lets the drop handler judge it.</summary>
        private static DropInfo Evaluate(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            // In this stub, a target without a DropHandler refuses every drop, whereas the library
            // then falls back to its own default drop handler.
            IDropTarget handler = itemsControl != null ? GetDropHandler(itemsControl) : null;
            if (handler == null)
            {
                e.Effects = DragDropEffects.None;
                return null;
            }
            DropInfo dropInfo = new DropInfo(itemsControl, e, currentDrag);
            handler.DragOver(dropInfo);
            dropInfo.Effects &= e.AllowedEffects;
            return dropInfo;
        }

        private static void ShowAdorner(DropInfo dropInfo)
        {
            Type adornerType = dropInfo.DropTargetAdorner;
            if (adornerType == null || !typeof(DropTargetAdorner).IsAssignableFrom(adornerType))
            {
                return;
            }
            UIElement adorned = dropInfo.VisualTarget;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorned);
            if (layer == null)
            {
                return;
            }
            currentAdorner = (Adorner)Activator.CreateInstance(adornerType, adorned, dropInfo);
            layer.Add(currentAdorner);
        }

        private static void RemoveAdorner()
        {
            Adorner adorner = currentAdorner;
            currentAdorner = null;
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
            }
        }
    }
}
