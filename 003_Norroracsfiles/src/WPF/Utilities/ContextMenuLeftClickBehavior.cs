/*
 * Opens an element's ContextMenu on a left click when the attached IsLeftClickEnabled flag is
 * true. The change callback subscribes one shared handler: to Click on ButtonBase controls, or to
 * MouseLeftButtonUp on any other UIElement. It removes that handler when the flag turns false. The
 * handler places the menu on the clicked element and opens it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace NorroRa.WPF.Utilities
{
    public static class ContextMenuLeftClickBehavior
    {
        public static readonly DependencyProperty IsLeftClickEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsLeftClickEnabled",
                typeof(bool),
                typeof(ContextMenuLeftClickBehavior),
                new UIPropertyMetadata(false, OnIsLeftClickEnabledChanged));

        public static bool GetIsLeftClickEnabled(DependencyObject obj)
        { return (bool)obj.GetValue(IsLeftClickEnabledProperty); }
        public static void SetIsLeftClickEnabled(DependencyObject obj, bool value)
        { obj.SetValue(IsLeftClickEnabledProperty, value); }

        private static void OnIsLeftClickEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as UIElement;
            if (element != null)
            {
                // Any value other than a true bool, including the default false, takes the
                // unsubscribe branch.
                if (e.NewValue is bool && (bool)e.NewValue)
                {
                    // Buttons get Click rather than MouseLeftButtonUp. The handler takes plain
                    // RoutedEventArgs, so the same method fits both event types.
                    if (element is ButtonBase)
                    {
                        (element as ButtonBase).Click += OnMouseLeftButtonUp;
                    }
                    else
                    {
                        element.MouseLeftButtonUp += OnMouseLeftButtonUp;
                    }
                }
                else
                {
                    if (element is ButtonBase)
                    {
                        (element as ButtonBase).Click -= OnMouseLeftButtonUp;
                    }
                    else
                    {
                        element.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                    }
                }
            }
        }

        /// <summary>
        /// The element must already have a ContextMenu. PlacementTarget is assigned before IsOpen
        /// so the menu is positioned against the element that was clicked.
        /// </summary>
        private static void OnMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.ContextMenu.PlacementTarget = frameworkElement;
                frameworkElement.ContextMenu.IsOpen = true;
            }
        }
    }
}
