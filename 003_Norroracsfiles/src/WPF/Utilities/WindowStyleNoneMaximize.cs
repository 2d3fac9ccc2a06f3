/*
 * Makes a window maximize to the work area of the monitor it is on by answering WM_GETMINMAXINFO
 * itself. Setting the attached MaximizeToWorkingArea flag to true subscribes to SourceInitialized.
 * Once the native handle exists, a hook is added to its HwndSource. On each WM_GETMINMAXINFO the
 * hook reads the MINMAXINFO structure behind lParam, replaces the maximized position, maximized
 * size and minimum track size, and writes the structure back. The nested MONITORINFO, RECT, POINT
 * and MINMAXINFO types mirror the native layouts these calls marshal.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace NorroRa.WPF.Utilities
{
    public static class WindowStyleNoneMaximize
    {
        #region MaximizeToWorkingArea
        
        public static readonly DependencyProperty MaximizeToWorkingAreaProperty =
            DependencyProperty.RegisterAttached(
                "MaximizeToWorkingArea",
                typeof(bool),
                typeof(WindowStyleNoneMaximize),
                new UIPropertyMetadata(OnMaximizeToWorkingAreaChanged));

        public static bool GetMaximizeToWorkingArea(Window obj)
        { return (bool)obj.GetValue(MaximizeToWorkingAreaProperty); }
        public static void SetMaximizeToWorkingArea(Window obj, bool value)
        { obj.SetValue(MaximizeToWorkingAreaProperty, value); }

        private static void OnMaximizeToWorkingAreaChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Window wnd = sender as Window;
            if (wnd == null) return;
            // Only true subscribes; false leaves an existing subscription in place. The flag has
            // to be set before SourceInitialized fires, as a XAML setter is, or the hook is never
            // added.
            if ((bool)e.NewValue == true)
            {
                wnd.SourceInitialized += OnWindowSourceInitialized;
            }
        }

        private static void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            Window wnd = sender as Window;
            if (wnd != null)
            {
                var hwndSource = HwndSource.FromHwnd(
                    (new WindowInteropHelper(wnd)).Handle);
                // WindowProc is static and shared by every window, and it finds its window through
                // the handle it receives.
                hwndSource.AddHook(WindowProc);
            }
        }

        private static IntPtr WindowProc(
                IntPtr hwnd,
                int msg,
                IntPtr wParam,
                IntPtr lParam,
                ref bool handled
                )
        {
            switch (msg)
            {
                case 0x0024: /* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    // Marks the message handled so the hook's zero return is used as the result.
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // The structure is copied out of lParam, edited, and copied back at the end; without
            // the final write the edits would have no effect.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            // The window is recovered from the handle's root visual so its MinWidth and MinHeight
            // can be read below.
            Window wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            // MONITOR_DEFAULTTONEAREST returns the monitor closest to the window even when the
            // window lies off every screen. If a zero handle does come back, the structure is
            // written back unchanged.
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();

                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor, hence the work area's offset
                // from the monitor edge; the window is then pushed one pixel past each side. For
                // example, a 1920 by 1080 monitor at 0,0 with a 40 pixel taskbar at the bottom has
                // a work area from 0,0 to 1920,1040, giving position -1,-1 and size 1922 by 1042.
                // With the taskbar at the top instead, the work top is 40, so y becomes 39 and the
                // height is still 1042.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left) - 1;
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top) - 1;
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left) + 2;
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top) + 2;


                // Minimum track size comes from MinWidth and MinHeight truncated to whole numbers.
                // ptMaxTrackSize is left as the system supplied it.
                mmi.ptMinTrackSize.x = (int)wnd.MinWidth;
                mmi.ptMinTrackSize.y = (int)wnd.MinHeight;
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// cbSize must hold the structure size before GetMonitorInfo is called. MONITORINFO is
            /// a class, so it is passed as a pointer and the call fills rcMonitor and rcWork in
            /// place.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public static readonly RECT Empty = new RECT();

            public int Width
            {
                // Width uses Abs so a rectangle whose right is less than its left still gives a
                // positive width. Height does not, so a rectangle with bottom above top gives a
                // negative height.
                get { return Math.Abs(right - left); }  // Abs needed for BIDI OS
            }
            public int Height
            {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }


            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// Zero-area and inverted rectangles both count as empty; for example, left 10 with
            /// right 10 is empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }

            public override string ToString()
            {
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            /// <summary>
            /// The hash is the sum of the four edges, so 0,0,10,10 and 10,10,0,0 share a hash code
            /// while comparing unequal.
            /// </summary>
            public override int GetHashCode()
            {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            /// <summary>
            /// Equality compares all four edges; Equals delegates here after its type check.
            /// </summary>
            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>x coordinate of point.</summary>
            public int x;
            /// <summary>y coordinate of point.</summary>
            public int y;

            /// <summary>Construct a point of coordinates (x,y).</summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Field order matches the native MINMAXINFO layout, which PtrToStructure and
        /// StructureToPtr rely on. ptReserved is carried through untouched.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        #endregion
    }
}
