/*
 * Attached property that makes clicking a Button move keyboard focus to another Control named in
 * XAML. Setting the value on a Button hooks its Click event; each click reads the value current at
 * that moment and focuses that control.
 */
using System.Windows;
using System.Windows.Controls;
namespace NorroRa.WPF.Utilities
{
    public static class ButtonFocusUtil
    {
        public static readonly DependencyProperty FocusElementOnClickProperty =
            DependencyProperty.RegisterAttached("FocusElementOnClick", typeof(Control), typeof(ButtonFocusUtil),
                                                 new UIPropertyMetadata(null, OnFocusElementOnClickChanged));

        private static void OnFocusElementOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button;

            if (button == null)
            {
                return;
            }

            // Runs on every change of the value, including a change back to null, and adds a
            // handler each time; a null value at click time makes the handler do nothing.
            button.Click += OnButtonClicked;

        }

        static void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null)
            {
                return;
            }

            var control = GetFocusElementOnClick(button);
            if (control != null)
            {
                control.Focus();
            }

        }

        public static void SetFocusElementOnClick(Button element, Control value)
        {
            element.SetValue(FocusElementOnClickProperty, value);
        }
        public static Control GetFocusElementOnClick(Button element)
        {
            return (Control)element.GetValue(FocusElementOnClickProperty);
        }
    }
}
