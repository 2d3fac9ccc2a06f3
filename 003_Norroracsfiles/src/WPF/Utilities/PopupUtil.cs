/*
 * Attached property that makes a Popup trail the mouse over a FrameworkElement. Assigning a Popup
 * hooks the element's MouseMove, any other value unhooks it, and each move reads the current Popup
 * back and shifts its offsets to the pointer position.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
namespace NorroRa.WPF.Utilities
{
    public static class PopupUtil
    {

        private static void OnFollowMousePositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var frameworkElement = d as FrameworkElement;

            if (frameworkElement == null)
            {
                return;
            }

            // A null value is not a Popup, so clearing the property unhooks the handler.
            if (e.NewValue is Popup)
            {


                frameworkElement.MouseMove += OnMouseMove;
            }
            else
            {
                frameworkElement.MouseMove -= OnMouseMove;

            }


        }

        static void OnMouseMove(Object sender, MouseEventArgs e)
        {
            var element = sender as FrameworkElement;

            var popup = GetFollowMousePosition(element);

            if (popup == null)
            {
                return;
            }

            var mousePos = e.GetPosition(element);

            
            // Position is relative to the element; a 20-unit gap keeps the popup off the pointer,
            // so a pointer at (100, 40) gives offsets (120, 60).
            popup.HorizontalOffset = mousePos.X + 20;
            popup.VerticalOffset = mousePos.Y + 20;

        }

        public static void SetFollowMousePosition(FrameworkElement element, Popup value)
        {
            element.SetValue(FollowMousePositionProperty, value);
        }
        public static Popup GetFollowMousePosition(FrameworkElement element)
        {
            return (Popup)element.GetValue(FollowMousePositionProperty);
        }

        public static readonly DependencyProperty FollowMousePositionProperty =
            DependencyProperty.RegisterAttached("FollowMousePosition", typeof(Popup), typeof(PopupUtil),
                new PropertyMetadata(null, OnFollowMousePositionChanged));



    }
}
