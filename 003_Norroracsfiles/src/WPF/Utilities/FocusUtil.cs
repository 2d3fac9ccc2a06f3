/*
 * A set of attached properties that steer keyboard focus and text selection from XAML. Each
 * property's change callback subscribes or unsubscribes static event handlers on the element it is
 * set on, and the handlers read the attached values back at event time, so no state is kept beyond
 * the properties themselves. FocusOnLoad and SelectAllTextOnFocus work together: a TextBox focused
 * on load gets all its text selected when both are set, and otherwise gets its caret moved to the
 * end. UnselectOnFocusLost clears list or tree selection once focus leaves the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorroRa.Pages;
using NorroRa.WPF.Extensions;

namespace NorroRa.WPF.Utilities
{
    public class FocusUtil
    {
        // Register a dependency property with the specified property name, 
        // property type, owner type, and property metadata. 
        public static readonly DependencyProperty FocusOnTrueProperty =
            DependencyProperty.RegisterAttached(
                "FocusOnTrue",
                typeof(bool),
                typeof(FocusUtil),
                new PropertyMetadata(false, OnFocusOnTrueChanged));

        /// <summary>
        /// Only a change of value reaches this callback, so focusing again needs the bound value to
        /// go false and back to true; elements that are not Controls are ignored.
        /// </summary>
        private static void OnFocusOnTrueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var element = d as Control;

            if (element == null)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {
                element.Focus();
            }
        }

        public static void SetFocusOnTrue(Control element, bool value)
        {
            element.SetValue(FocusOnTrueProperty, value);
        }
        public static bool GetFocusOnTrue(Control element)
        {
            return (bool)element.GetValue(FocusOnTrueProperty);
        }


        public static readonly DependencyProperty SelectAllTextOnEnterProperty =
            DependencyProperty.RegisterAttached("SelectAllTextOnEnter", typeof(bool), typeof(FocusUtil),
                                                new PropertyMetadata(false, SelectAllTextOnEnterChanged));

        private static void SelectAllTextOnEnterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TextBox;

            if (element != null )
            {

                if ((bool)e.NewValue == true)
                {
                    // PreviewKeyDown tunnels, so this runs before the TextBox's own key handling.
                    element.PreviewKeyDown += OnKeyDown;
                }
                else
                {
                    element.PreviewKeyDown -= OnKeyDown;
                }
            }
        }

        public static bool GetSelectAllTextOnEnter(TextBox obj)
        {
            return (bool)obj.GetValue(SelectAllTextOnEnterProperty);
        }

        public static void SetSelectAllTextOnEnter(TextBox obj, bool value)
        {
            obj.SetValue(SelectAllTextOnEnterProperty, value);
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        public static readonly DependencyProperty FocusOnMouseOver =
            DependencyProperty.RegisterAttached("FocusOnMouseOver", typeof(bool), typeof(FocusUtil),
                                                new PropertyMetadata(default(bool), FocusOnMouseOverChanged));

        // When we hover with the mouse, it refocuses that element if it doesn't have focus
        private static void FocusOnMouseOverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hard cast: setting this on something that is not a UIElement throws.
            var el = (UIElement)d;
            if ((bool)e.NewValue == true)
            {
                // MouseEnter fires only on crossing into the element, so focus is taken once per
                // entry, not on every move.
                el.MouseEnter += OnMouseEnter;
            }
            else
            {
                el.MouseEnter -= OnMouseEnter;
            }
        }

        private static void OnMouseEnter(object sender, MouseEventArgs e)
        {
            ((UIElement)sender).Focus();
        }

        public static void SetFocusOnMouseOver(UIElement element, bool value)
        {
            element.SetValue(FocusOnMouseOver, value);
        }

        public static bool GetFocusOnMouseOver(UIElement element)
        {
            return (bool)element.GetValue(FocusOnMouseOver);
        }



        public static readonly DependencyProperty UnselectOnFocusLost =
            DependencyProperty.RegisterAttached("UnselectOnFocusLost", typeof(bool), typeof(FocusUtil),
                                                new PropertyMetadata(default(bool), UnselectOnFocusLostChanged));

        private static void UnselectOnFocusLostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var el = (UIElement)d;
            if ((bool)e.NewValue == true)
            {
                // LostFocus bubbles, so this also fires when an item inside the control loses
                // focus, which is why the ListBox case checks where focus went.
                el.LostFocus += OnLostFocus;
            }
            else
            {
                el.LostFocus -= OnLostFocus;
            }


        }

        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var listBoxCast = sender as ListBox;
            if (listBoxCast != null)
            {
                DependencyObject depObj = null;
                var src = Keyboard.FocusedElement as DependencyObject;
                if (src != null)
                {
                    depObj = src;
                    // Walks up the visual tree from the element Keyboard reports as focused;
                    // reaching the ListBox means focus stayed inside it, for example when moving
                    // from one item to another, so the selection is kept. Ending at null, or
                    // having no focused element, unselects everything.
                    while (depObj != null && depObj != listBoxCast)
                    {
                        depObj = VisualTreeHelper.GetParent(depObj);
                    }
                }

                if (depObj != listBoxCast)
                {
                    listBoxCast.UnselectAll();
                }
            }
            else
            {
                var treeView = sender as TreeViewExtended;
                if (treeView != null)
                {
                    // For the tree, only a selected item view model implementing
                    // IListableLabel<TaskCategoryLabelViewModel> is cleared; other items or no
                    // selection are left alone.
                    var taskCatLabelVM = treeView.SelectedItem as IListableLabel<TaskCategoryLabelViewModel>;
                    if (taskCatLabelVM != null)
                    {
                        taskCatLabelVM.IsFocused = false;
                        taskCatLabelVM.IsSelected = false;
                    }
                }
            }
        }

        public static void SetUnselectOnFocusLost(UIElement element, bool value)
        {
            element.SetValue(UnselectOnFocusLost, value);
        }

        public static bool GetUnselectOnFocusLost(UIElement element)
        {
            return (bool)element.GetValue(UnselectOnFocusLost);
        }




        public static readonly DependencyProperty LoseFocusOnClick =
            DependencyProperty.RegisterAttached("LoseFocusOnClick", typeof(bool), typeof(FocusUtil),
                                                new PropertyMetadata(default(bool), LoseFocusOnClickChanged));

        private static void LoseFocusOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var el = (UIElement)d;
            // Reads the new value back through the getter, which gives the same result as
            // e.NewValue.
            if (GetLoseFocusOnClick(el) == true)
            {
                // Buttons mark left mouse-down as handled, so they are hooked through Click
                // instead of MouseDown.
                var button = el as Button;
                if (button != null)
                {
                    button.Click += OnButtonClick;
                }
                else
                {
                    el.MouseDown += OnMouseDown;
                }
            }
            else
            {
                var button = el as Button;
                if (button != null)
                {
                    button.Click -= OnButtonClick;
                }
                else
                {
                    el.MouseDown -= OnMouseDown;
                }
            }
        }


        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var control = (UIElement)sender;
            // Checks the value and visibility again at click time; a hidden button leaves focus
            // alone.
            if (GetLoseFocusOnClick(control) == true && control.IsVisible)
            {
                Keyboard.ClearFocus();
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left press on a visible element that does not already have keyboard focus
            // acts: focus is cleared from whatever held it, and this element then requests it.
            if (e.ChangedButton == MouseButton.Left)
            {
                var control = (UIElement) sender;

                if (GetLoseFocusOnClick(control) == true && control.IsVisible)
                {
                    if (Keyboard.FocusedElement != sender)
                    {
                        Keyboard.ClearFocus();
                        Keyboard.Focus(control);   
                    }

                }
            }
        }


        public static void SetLoseFocusOnClick(UIElement element, bool value)
        {
            element.SetValue(LoseFocusOnClick, value);
        }

        public static bool GetLoseFocusOnClick(UIElement element)
        {
            return (bool)element.GetValue(LoseFocusOnClick);
        }



        public static readonly DependencyProperty FocusOnLoadProperty =
            DependencyProperty.RegisterAttached("FocusOnLoad",
                                                typeof(bool),
                                                typeof(FocusUtil),
                                                new PropertyMetadata(false, FocusOnLoadPropertyChanged));

        static void FocusOnLoadPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var el = (UIElement)d;
            // as bool? turns a null new value into false; only true is acted on, and setting false
            // later does not remove a Loaded handler that has not yet run.
            if ((e.NewValue as bool?).GetValueOrDefault(false))
            {
                // TextBox is tested before FrameworkElement because it is one too and needs the
                // caret step; a plain UIElement has no Loaded event and is focused at once.
                var elCast = el as TextBox;
                if (elCast != null)
                {
                    elCast.Loaded += TextBoxLoaded;
                }
                else
                {
                    var elCast2 = el as FrameworkElement;
                    if (elCast2 != null)
                    {
                        elCast2.Loaded += FrameworkElementLoaded;
                    }
                    else
                    {
                        el.Focus();
                    }
                }
            }
        }

        static void FrameworkElementLoaded(object sender, RoutedEventArgs e)
        {
            var frameworkElement = (FrameworkElement)sender;
            // Unsubscribing first means focusing happens only on the first load, not each time the
            // element is loaded into the tree again.
            frameworkElement.Loaded -= FrameworkElementLoaded;
            frameworkElement.Focus();
        }

        static void TextBoxLoaded(object sender, System.EventArgs e)
        {
            var textBox = (TextBox)sender;
            textBox.Loaded -= TextBoxLoaded;
            textBox.Focus();

            // Focus above raises PreviewGotKeyboardFocus, which selects all when
            // SelectAllTextOnFocus is set; otherwise the caret goes to the end with nothing
            // selected, for example index 3 for the text "abc".
            if (GetSelectAllTextOnFocus(textBox) == false)
            {
                textBox.Select(textBox.Text.Length, 0);
            }
        }

        /// <summary>
        /// Tells the XAML designer to offer this property on TextBoxes; the accessors themselves
        /// accept any DependencyObject.
        /// </summary>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static Boolean GetFocusOnLoad(DependencyObject @object)
        {
            return (Boolean)@object.GetValue(FocusOnLoadProperty);
        }

        public static void SetFocusOnLoad(DependencyObject @object, Boolean value)
        {
            @object.SetValue(FocusOnLoadProperty, value);
        }


        public static readonly DependencyProperty SelectAllTextOnFocusProperty =
            DependencyProperty.RegisterAttached("SelectAllTextOnFocus", typeof(bool), typeof(FocusUtil),
                                                new PropertyMetadata(false, SelectAllTextOnFocusPropertyChanged));

        private static void SelectAllTextOnFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TextBox;

            if (element != null )
            {

                if ((bool)e.NewValue == true)
                {
                    // Keyboard focus selects all; a mouse press on an unfocused box is intercepted
                    // so that the box is focused through the keyboard path instead.
                    element.PreviewGotKeyboardFocus += OnKeyboardFocusSelectText;
                    element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                }
                else
                {
                    element.PreviewGotKeyboardFocus -= OnKeyboardFocusSelectText;
                    element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                }
            }
        }

        public static bool GetSelectAllTextOnFocus(TextBox obj)
        {
            return (bool)obj.GetValue(SelectAllTextOnFocusProperty);
        }

        public static void SetSelectAllTextOnFocus(TextBox obj, bool value)
        {
            obj.SetValue(SelectAllTextOnFocusProperty, value);
        }


        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns early when no TextBox is found walking up from the original source,
            // including when that source is not a UIElement.
            if (GetParentFromVisualTree(e.OriginalSource) == null)
            {
                return;
            }

            var textbox = (TextBox)sender;
            if (textbox != null && Keyboard.FocusedElement != textbox)
            {
                textbox.Focus();
                // Marking the event handled stops the TextBox's own mouse-down from placing the
                // caret and collapsing the selection that focusing just made; a press on an
                // already focused box passes through so the caret can be placed normally.
                e.Handled = true;

            }
        }
      

        /// <summary>
        /// Returns the source itself or its nearest TextBox ancestor, or null when the source isn't
        /// a UIElement or no TextBox lies above it.
        /// </summary>
        private static DependencyObject GetParentFromVisualTree(object source)
        {
            DependencyObject parent = source as UIElement;
            while (parent != null && !(parent is TextBox))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            var self = sender;
            var focusedElement = e.NewFocus;
            var orgSource = e.OriginalSource as TextBox;

            // Uses the original source, so only a TextBox that receives focus is selected;
            // anything else gaining focus inside it is ignored.
            if (orgSource != null)
            {
                orgSource.SelectAll();
            }
        }

    }
}
