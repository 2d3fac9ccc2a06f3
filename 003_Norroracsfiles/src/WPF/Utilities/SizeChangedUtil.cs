/*
 * Attached boolean that, when true on a FrameworkElement, forces a synchronous layout pass on that
 * element every time its size changes. The change callback adds or removes the SizeChanged
 * handler, and elements that are not FrameworkElements are ignored.
 */
using System;
using System.Windows;

namespace NorroRa.WPF.Utilities
{
    public static class SizeChangedUtil
    {

        private static void OnUpdateLayoutOnSizeChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;

            if (element == null)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {
                element.SizeChanged += OnElementSizeChanged;
            }
            else
            {

                element.SizeChanged -= OnElementSizeChanged;

            }


        }

        static void OnElementSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // UpdateLayout runs any pending measure and arrange at once, so the ActualWidth of
            // children and similar values are settled before this handler returns.
            element.UpdateLayout();
        }

        public static void SetUpdateLayoutOnSizeChanged(FrameworkElement element, bool value)
        {
            element.SetValue(UpdateLayoutOnSizeChangedProperty, value);
        }
        public static bool GetUpdateLayoutOnSizeChanged(FrameworkElement element)
        {
            return (bool)element.GetValue(UpdateLayoutOnSizeChangedProperty);
        }

        public static readonly DependencyProperty UpdateLayoutOnSizeChangedProperty =
            DependencyProperty.RegisterAttached("UpdateLayoutOnSizeChanged", typeof(bool), typeof(SizeChangedUtil),
                new PropertyMetadata(false, OnUpdateLayoutOnSizeChangedChanged));



    }
}
