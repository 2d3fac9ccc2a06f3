/*
 * Attached boolean on a ListBox whose change callback wires its Loaded and SelectionChanged events
 * to the handlers below. Turning it on adds both handlers; turning it off removes only the
 * SelectionChanged one, so Loaded stays attached. Elements that are not ListBoxes are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroRa.WPF.Utilities
{
    public static class SelectionChangedUtil
    {

        private static void OnScrollToSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listbox = d as ListBox;

            if (listbox == null)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {

                listbox.Loaded += OnListboxLoaded;
                listbox.SelectionChanged += OnListBoxSelectionChanged;
            }
            else
            {

                listbox.SelectionChanged -= OnListBoxSelectionChanged;

            }


        }

        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // AddedItems holds the items that became selected in this change; here only its count
            // is read.
            if (e.AddedItems != null)
            {
                var item = e.AddedItems.Count;
            }
        }


        private static void OnListboxLoaded(object sender, RoutedEventArgs e)
        {

        }



        public static void SetScrollToSelectedItem(ListBox element, bool value)
        {
            element.SetValue(ScrollToSelectedItemProperty, value);
        }
        public static bool GetScrollToSelectedItem(ListBox element)
        {
            return (bool)element.GetValue(ScrollToSelectedItemProperty);
        }

        /// <summary>
        /// Defaults to false, so nothing is hooked until a ListBox sets it to true.
        /// </summary>
        public static readonly DependencyProperty ScrollToSelectedItemProperty =
            DependencyProperty.RegisterAttached("ScrollToSelectedItem",
                                                typeof(bool),
                                                typeof(SelectionChangedUtil),
                new PropertyMetadata(false, OnScrollToSelectedItemChanged));



    }
}
