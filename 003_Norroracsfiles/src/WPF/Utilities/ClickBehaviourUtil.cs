/*
 * Passes a mouse press on an element along to its visual parent. When the attached ClickThrough
 * flag is true, a PreviewMouseDown handler on the element raises a fresh MouseDown event on the
 * element's immediate visual parent. Setting the flag to false removes that same static handler.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace NorroRa.WPF.Utilities
{
    public class ClickBehaviourUtil
    {
        public static readonly DependencyProperty ClickThroughProperty =
            DependencyProperty.RegisterAttached(
                "ClickThrough",
                typeof(bool),
                typeof(ClickBehaviourUtil),
                new PropertyMetadata(OnClickThroughChanged));

        public static void SetClickThrough(DependencyObject o, bool value)
        {
            o.SetValue(ClickThroughProperty, value);
        }

        public static bool GetClickThrough(DependencyObject o)
        {
            return (bool)o.GetValue(ClickThroughProperty);
        }

        /// <summary>
        /// Any DependencyObject that is not a UIElement is ignored, since only UIElements expose
        /// PreviewMouseDown.
        /// </summary>
        private static void OnClickThroughChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool clickThrough = (bool)e.NewValue;

            if (!(d is UIElement element))
            {
                return;
            }

            if (clickThrough)
            {
                element.PreviewMouseDown += Element_PreviewMouseDown;
            }
            else
            {
                element.PreviewMouseDown -= Element_PreviewMouseDown;
            }
        }

        private static void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is UIElement feSender)
            {
                // The new args copy the device, timestamp and button but carry MouseDownEvent, so
                // the parent gets a MouseDown that starts routing from the parent itself. The
                // original preview event is not marked handled, so the element still receives its
                // own press.
                MouseButtonEventArgs mouseButtonEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
                mouseButtonEventArgs.RoutedEvent = UIElement.MouseDownEvent;

                UIElement parent = (UIElement)VisualTreeHelper.GetParent(feSender);

                parent.RaiseEvent(mouseButtonEventArgs);

            }
        }
    }
}
