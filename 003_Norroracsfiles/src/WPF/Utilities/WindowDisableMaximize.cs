/*
 * Adds or removes the maximize box in a window's native frame according to the attached
 * DisableMaximize flag. The change callback applies the flag at once if the window is loaded,
 * otherwise on Loaded. It reads the window's style bits with GetWindowLong and writes them back
 * with WS_MAXIMIZEBOX cleared or set.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace NorroRa.WPF.Utilities
{
    public class WindowDisableMaximize
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;

        public static readonly DependencyProperty DisableMaximizeProperty =
            DependencyProperty.RegisterAttached("DisableMaximize", typeof(bool), typeof(WindowDisableMaximize),
                new PropertyMetadata(false, OnDisableMaximizeChanged));

        private static void OnDisableMaximizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window window))
            {
                return;
            }
            if (window.IsLoaded)
            {
                DisableMaximizeOnWindow(window);
            }
            else
            {
                // This lambda is never removed, so the style is reapplied on each later Loaded,
                // using the flag's value at that moment.
                window.Loaded += (s, e2) => DisableMaximizeOnWindow(window);
            }
        }

        public static void SetDisableMaximize(Window element, bool value)
        {
            element.SetValue(DisableMaximizeProperty, value);
        }

        public static bool GetDisableMaximize(Window element)
        {
            return (bool)element.GetValue(DisableMaximizeProperty);
        }

        private static void DisableMaximizeOnWindow(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            int style = GetWindowLong(hwnd, GWL_STYLE);
            // The flag is read from the window rather than from the change args. For example, a
            // style of 0x00CF0000 contains the 0x10000 bit. With the flag true, style & ~0x10000
            // gives 0x00CE0000 and the box disappears; with the flag false the bit is ORed back
            // in.
            _ = SetWindowLong(hwnd, GWL_STYLE, GetDisableMaximize(window) ? style&~WS_MAXIMIZEBOX : style|WS_MAXIMIZEBOX);
        }
    }
}
