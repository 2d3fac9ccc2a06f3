/*
 * Assigns a window's Owner from the attached Parent value each time that value changes.
 */
using System;
using System.Windows;

namespace NorroRa.WPF.Utilities
{
    public class WindowParentToOwner
    {
        public static readonly DependencyProperty ParentProperty =
            DependencyProperty.RegisterAttached("Parent", typeof(UIElement), typeof(WindowParentToOwner),
            new PropertyMetadata(null, OnParentChanged));

        private static void OnParentChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // The target must be a Window or this cast throws. Parent is typed UIElement, but only
            // a Window is accepted: any other element, and null, throws ArgumentException.
            // Ownership therefore cannot be cleared through this property.
            Window window = (Window)sender;
            Window parentWindow = e.NewValue as Window;
            if(parentWindow is Window)
            {
                window.Owner = parentWindow;
            }
            else
            {
                throw new ArgumentException("Parent must be a window to be an Owner of a window");
            }
        }

        public static void SetParent(Window element, UIElement value)
        {
            element.SetValue(ParentProperty, value);
        }

        public static UIElement GetParent(Window element)
        {
            return (UIElement)element.GetValue(ParentProperty);
        }
    }
}
