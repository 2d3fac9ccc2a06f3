using System;
using System.Collections.Generic;
using System.Linq;
using Stylet;
using NorroRa.Pages.WindowStack;

namespace NorroRa.Pages
{
    /// <summary>
    /// A stack of sub windows shown as separate windows, kept aligned one above the other with a gap.
    /// Top, Left, Width and Height are the bounds of the whole stack (computed by the placement strategy).
    /// SubWindows are kept in the order they were added; SelectedSubWindowPlacement tells whether new sub windows
    /// appear on top of the stack or at its bottom, SelectedExpandDirection whether the stack keeps its top edge
    /// and grows downward, or keeps its bottom edge and grows upward.
    /// </summary>
    public class WindowStackViewModel : Screen
    {
        public enum SubWindowPlacement
        {
            Top,
            Bottom
        }

        public enum ExpandDirection
        {
            Downward,
            Upward
        }

        protected IWindowManager windowManager;
        protected ISubWindowFactory subWindowFactory;

        private readonly ISubWindowPlacementStrategy expandDownwardPlacementStrategy = new ExpandDownwardPlacementStrategy();
        private readonly ISubWindowPlacementStrategy expandUpwardPlacementStrategy = new ExpandUpwardPlacementStrategy();

        public BindableCollection<SubWindowViewModel> SubWindows { get; } = new BindableCollection<SubWindowViewModel>();

        private SubWindowPlacement _selectedSubWindowPlacement = SubWindowPlacement.Bottom;
        public SubWindowPlacement SelectedSubWindowPlacement
        {
            get { return _selectedSubWindowPlacement; }
            set
            {
                if (SetAndNotify(ref _selectedSubWindowPlacement, value))
                {
                    RepositionSubWindows();
                }
            }
        }

        private ExpandDirection _selectedExpandDirection = ExpandDirection.Downward;
        public ExpandDirection SelectedExpandDirection
        {
            get { return _selectedExpandDirection; }
            set
            {
                if (SetAndNotify(ref _selectedExpandDirection, value))
                {
                    RepositionSubWindows();
                }
            }
        }

        private int _gap = 4;
        public int Gap
        {
            get { return _gap; }
            set
            {
                if (SetAndNotify(ref _gap, value))
                {
                    RepositionSubWindows();
                }
            }
        }

        private int _top = 100;
        public int Top
        {
            get { return _top; }
            set { SetAndNotify(ref _top, value); }
        }

        private int _left = 100;
        public int Left
        {
            get { return _left; }
            set { SetAndNotify(ref _left, value); }
        }

        private int _width;
        public int Width
        {
            get { return _width; }
            set { SetAndNotify(ref _width, value); }
        }

        private int _height;
        public int Height
        {
            get { return _height; }
            set { SetAndNotify(ref _height, value); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetAndNotify(ref _title, value); }
        }

        /// <summary>
        /// Adds a sub window to the stack (on top or at the bottom, see SelectedSubWindowPlacement),
        /// lines up all sub windows and shows the new one. The sub window leaves the stack when it closes;
        /// when the user resizes or moves it, the others follow.
        /// </summary>
        public void AddSubWindow(SubWindowViewModel subWindow)
        {
            subWindow.SetOwner(this);

            // The stack is as wide as its widest minimum.
            if (Width < subWindow.MinWidth)
            {
                Width = subWindow.MinWidth;
            }

            SubWindows.Add(subWindow);
            subWindow.SizeChangedManually += OnSubWindowSizeChangedManually;
            subWindow.Closed += OnSubWindowClosed;

            RepositionSubWindows();

            windowManager.ShowWindow(subWindow);
        }

        protected override void OnClose()
        {
            // The sub windows are separate windows: close them with the stack.
            List<SubWindowViewModel> subWindows = SubWindows.ToList();
            foreach (SubWindowViewModel subWindow in subWindows)
            {
                DetachSubWindow(subWindow);
            }
            SubWindows.Clear();

            foreach (SubWindowViewModel subWindow in subWindows)
            {
                subWindow.RequestClose();
            }

            base.OnClose();
        }

        private void OnSubWindowSizeChangedManually(SubWindowViewModel subWindow)
        {
            GetPlacementStrategy().ResizeSubWindowsRelativeTo(this, GetSubWindowsFromBottomToTop(), subWindow);
        }

        private void OnSubWindowClosed(object sender, CloseEventArgs e)
        {
            SubWindowViewModel subWindow = (SubWindowViewModel)sender;
            DetachSubWindow(subWindow);
            SubWindows.Remove(subWindow);
            RepositionSubWindows();
        }

        private void DetachSubWindow(SubWindowViewModel subWindow)
        {
            subWindow.SizeChangedManually -= OnSubWindowSizeChangedManually;
            subWindow.Closed -= OnSubWindowClosed;
        }

        /// <summary>
        /// Lines up all sub windows again from the stack's anchored edge.
        /// </summary>
        private void RepositionSubWindows()
        {
            if (SubWindows.Count <= 0)
            {
                // An empty stack keeps its anchored edge: the top when expanding downward, the bottom when upward.
                if (SelectedExpandDirection == ExpandDirection.Upward)
                {
                    Top += Height;
                }
                Height = 0;
                return;
            }

            GetPlacementStrategy().InitializeSubWindowPositions(this, GetSubWindowsFromBottomToTop());
        }

        private ISubWindowPlacementStrategy GetPlacementStrategy()
        {
            if (SelectedExpandDirection == ExpandDirection.Upward)
            {
                return expandUpwardPlacementStrategy;
            }

            return expandDownwardPlacementStrategy;
        }

        /// <summary>
        /// The sub windows in the order the placement strategies stack them: index 0 at the bottom, the last on top.
        /// New sub windows are added last, so they are on top for SubWindowPlacement.Top and at the bottom otherwise.
        /// </summary>
        private List<SubWindowViewModel> GetSubWindowsFromBottomToTop()
        {
            if (SelectedSubWindowPlacement == SubWindowPlacement.Top)
            {
                return SubWindows.ToList();
            }

            return Enumerable.Reverse(SubWindows).ToList();
        }
    }
}
