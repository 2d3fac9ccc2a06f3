/*
 * Turns native window messages into ICommand calls through three attached properties.
 * ResizeStarted runs on WM_ENTERSIZEMOVE, ResizeFinished on WM_EXITSIZEMOVE, and
 * ClickedOutsideModalWindow on WM_NCACTIVATE when the window is being drawn as inactive. Each
 * change callback waits for the window's Loaded event if needed, then adds a hook to the window's
 * HwndSource. That hook checks the message and runs the command with a null parameter when
 * CanExecute allows. Hooks are never removed; instead each one checks that its captured command is
 * still the property's current value.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace NorroRa.WPF.Utilities
{
    internal class WindowEventHooks
    {
        /// <summary>
        /// Windows sends WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE around a move loop as well as a
        /// resize loop, so these commands also fire when the window is only dragged.
        /// </summary>
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_NCACTIVATE = 0x0086;

        public static readonly DependencyProperty ResizeFinishedProperty =
            DependencyProperty.RegisterAttached("ResizeFinished", typeof(ICommand), typeof(WindowEventHooks),
                new PropertyMetadata(null, OnResizeFinishedChanged));

        /// <summary>
        /// Only a Window target works; any other sender fails the cast. A null or non-ICommand
        /// value throws ArgumentException, so the property cannot be cleared back to null.
        /// </summary>
        private static void OnResizeFinishedChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            Window window = (Window)sender;
            ICommand command = e.NewValue as ICommand;
            if (command is null)
            {
                throw new ArgumentException("Not a command!");
            }

            if (!window.IsLoaded)
            {
                RoutedEventHandler handler = null;
                // The handler is declared before it is assigned so the lambda can unsubscribe
                // itself. The attach therefore runs only on the first Loaded.
                handler = (s, e2) =>
                {
                    AttachResizeFinishedCommandToWindow(window, command);
                    window.Loaded -= handler;
                };
                window.Loaded += handler;
            }
            else
            {
                AttachResizeFinishedCommandToWindow(window, command);
            }
        }

        private static void AttachResizeFinishedCommandToWindow(Window window, ICommand command)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            IntPtr windowHandle = windowInteropHelper.Handle;
            // If no HwndSource exists for the handle, the null-conditional call skips the hook
            // without an error.
            HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource?.AddHook(
                (IntPtr wnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // Comparing against the current property value keeps hooks from earlier
                    // assignments inert. For example, after setting A and then B, the hook that
                    // captured A sees GetResizeFinished return B and does nothing.
                    if (msg == WM_EXITSIZEMOVE && command == GetResizeFinished(window))
                    {
                        if (command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                        // The message is marked handled whether or not the command ran, and the
                        // hook returns zero as the message result.
                        handled = true;
                    }
                    return IntPtr.Zero;
                });
        }

        public static void SetResizeFinished(Window element, ICommand value)
        {
            element.SetValue(ResizeFinishedProperty, value);
        }

        public static ICommand GetResizeFinished(Window element)
        {
            return (ICommand)element.GetValue(ResizeFinishedProperty);
        }


        public static readonly DependencyProperty ResizeStartedProperty =
            DependencyProperty.RegisterAttached("ResizeStarted", typeof(ICommand), typeof(WindowEventHooks),
                new PropertyMetadata(null, OnResizeStartedChanged));

        /// <summary>
        /// Same flow as ResizeFinished, with the same null rule and first-Loaded-only attach, but
        /// for the start of a size or move loop.
        /// </summary>
        private static void OnResizeStartedChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            Window window = (Window)sender;
            ICommand command = e.NewValue as ICommand;
            if (command is null)
            {
                throw new ArgumentException("Not a command!");
            }

            if (!window.IsLoaded)
            {
                RoutedEventHandler handler = null;
                handler = (s, e2) =>
                {
                    AttachResizeStartedCommandToWindow(window, command);
                    window.Loaded -= handler;
                };
                window.Loaded += handler;
            }
            else
            {
                AttachResizeStartedCommandToWindow(window, command);
            }
        }

        private static void AttachResizeStartedCommandToWindow(Window window, ICommand command)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            IntPtr windowHandle = windowInteropHelper.Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource?.AddHook(
                (IntPtr wnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // The same current-value check keeps hooks from replaced commands from
                    // running.
                    if (msg == WM_ENTERSIZEMOVE && command == GetResizeStarted(window))
                    {
                        if (command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                        handled = true;
                    }
                    return IntPtr.Zero;
                });
        }

        public static void SetResizeStarted(Window element, ICommand value)
        {
            element.SetValue(ResizeStartedProperty, value);
        }

        public static ICommand GetResizeStarted(Window element)
        {
            return (ICommand)element.GetValue(ResizeStartedProperty);
        }

        public static readonly DependencyProperty ClickedOutsideModalWindowProperty =
            DependencyProperty.RegisterAttached("ClickedOutsideModalWindow", typeof(ICommand), typeof(WindowEventHooks),
                new PropertyMetadata(null, OnClickedOutsideModalWindowChanged));

        /// <summary>
        /// Same flow as the resize properties: a null value throws, and the hook is attached once
        /// the window is loaded.
        /// </summary>
        private static void OnClickedOutsideModalWindowChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            Window window = (Window)sender;
            ICommand command = e.NewValue as ICommand;
            if (command is null)
            {
                throw new ArgumentException("Not a command!");
            }

            if (!window.IsLoaded)
            {
                RoutedEventHandler handler = null;
                handler = (s, e2) =>
                {
                    AttachClickedOutsideModalWindowCommandToWindow(window, command);
                    window.Loaded -= handler;
                };
                window.Loaded += handler;
            }
            else
            {
                AttachClickedOutsideModalWindowCommandToWindow(window, command);
            }
        }

        private static void AttachClickedOutsideModalWindowCommandToWindow(Window window, ICommand command)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            IntPtr windowHandle = windowInteropHelper.Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource?.AddHook(
                (IntPtr wnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // WM_NCACTIVATE arrives both when the window's frame turns active and when it
                    // turns inactive; a wParam of zero means inactive, and only then does the
                    // command run. Unlike the resize hooks, handled stays false, so normal
                    // processing of the message continues.
                    if (msg == WM_NCACTIVATE && command == GetClickedOutsideModalWindow(window))
                    {
                        if (wParam == IntPtr.Zero && command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                    }
                    return IntPtr.Zero;
                });
        }

        public static void SetClickedOutsideModalWindow(Window element, ICommand value)
        {
            element.SetValue(ClickedOutsideModalWindowProperty, value);
        }

        public static ICommand GetClickedOutsideModalWindow(Window element)
        {
            return (ICommand)element.GetValue(ClickedOutsideModalWindowProperty);
        }
    }
}
