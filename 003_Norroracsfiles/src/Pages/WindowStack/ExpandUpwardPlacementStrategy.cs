/*
 * Lays out a stack of sub-windows that grows upward from its first element. The first sub-window's
 * bottom is aligned to the stack's bottom, and later ones are placed above it, separated by the
 * stack's gap. Resizing and repositioning work around one chosen sub-window as in the downward
 * layout. Afterwards the stack's height and top are recomputed from its own SubWindows collection
 * and its selected placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorroRa.Pages.WindowStack
{
    public class ExpandUpwardPlacementStrategy : ISubWindowPlacementStrategy
    {
        public void InitializeSubWindowPositions(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows)
        {
            if(windowStack.SubWindows.Count <= 0)
                return;

            //Set first element based on windowStack bounds
            SubWindowViewModel firstSubWindow = subWindows[0];
            firstSubWindow.Top = windowStack.Top + windowStack.Height - firstSubWindow.Height; //We align the bottom of window stack to bottom of first sub window
            firstSubWindow.Left = windowStack.Left;
            firstSubWindow.Width = windowStack.Width;
            // Example: stack top 500, stack height 200 and first height 50 give a top of 650; a
            // next window of height 30 with gap 10 then gets 610.
            int startTop = firstSubWindow.Top;

            // Each later window is placed above the one before it, so index order runs from bottom
            // to top.
            for(int index = 1; index < subWindows.Count; index++)
            {
                SubWindowViewModel subWindow = subWindows[index];
                startTop = startTop - subWindow.Height - windowStack.Gap; //advance upward by window height and gap
                subWindow.Top = startTop;
                subWindow.Left = windowStack.Left;
                subWindow.Width = windowStack.Width;
            }

            CalculateSizeAndRepositionWindowStack(windowStack, subWindows);
        }

        /// <summary>
        /// Same width propagation as the downward layout: every other sub-window and the stack take
        /// the relative window's width, then positions are redone.
        /// </summary>
        public void ResizeSubWindowsRelativeTo(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows, SubWindowViewModel relativeSubWindow)
        {
            int targetWidth = relativeSubWindow.Width;
            foreach (SubWindowViewModel subwindow in subWindows)
            {
                if(subwindow != relativeSubWindow)
                    subwindow.Width = targetWidth;
            }
            windowStack.Width = targetWidth;
            PositionSubWindowsRelativeTo(windowStack, subWindows, relativeSubWindow);
        }

        public void PositionSubWindowsRelativeTo(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows, SubWindowViewModel relativeSubWindow)
        {
            //Get index describing first window that will be aligned relative to
            int relativeSubWindowIndex = subWindows.IndexOf(relativeSubWindow);

            //Align all windows that come AFTER relative 
            int relativeTop = relativeSubWindow.Top;
            int gap = windowStack.Gap;
            int relativeLeft = relativeSubWindow.Left;

            // Later sub-windows go above the relative one and earlier ones below, matching the
            // bottom-to-top order set at initialization.
            for(int index = relativeSubWindowIndex + 1; index < subWindows.Count; index++)
            {
                SubWindowViewModel subWindow = subWindows[index];
                relativeTop -= (gap + subWindow.Height);
                subWindow.Top = relativeTop; 
                subWindow.Left = relativeLeft;
            }

            //Reset to default, then go backwards
            relativeTop = relativeSubWindow.Top;
            for(int index = relativeSubWindowIndex - 1; index >= 0; index--)
            {
                SubWindowViewModel subWindow = subWindows[index];
                // Uses the height of the neighbour nearer the relative window: gap 10 and a
                // height-30 neighbour at 610 put this one at 650.
                relativeTop += gap + subWindows[index+1].Height;
                subWindow.Top = relativeTop;
                subWindow.Left = relativeLeft;
            }

            windowStack.Left = relativeLeft;
            CalculateSizeAndRepositionWindowStack(windowStack, subWindows);
        }

        public void CalculateSizeAndRepositionWindowStack(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows)
        {  
            // Height and top come from windowStack.SubWindows, not from the subWindows argument.
            int calculatedHeight = 0;
            for(int index = 0; index < windowStack.SubWindows.Count; index++)
                calculatedHeight += windowStack.SubWindows[index].Height;

            // Example: heights 50 and 30 with gap 10 give 90.
            calculatedHeight += windowStack.Gap * (windowStack.SubWindows.Count - 1);
            windowStack.Height = calculatedHeight;

            if(windowStack.SubWindows.Count > 0)
            {
                // Top placement takes the top of the last, highest sub-window, and Bottom
                // placement takes the first sub-window's top; any other placement leaves Top
                // unchanged.
                if(windowStack.SelectedSubWindowPlacement == WindowStackViewModel.SubWindowPlacement.Top)
                    windowStack.Top = windowStack.SubWindows[windowStack.SubWindows.Count - 1].Top;
                else if(windowStack.SelectedSubWindowPlacement == WindowStackViewModel.SubWindowPlacement.Bottom)
                    windowStack.Top = windowStack.SubWindows[0].Top;
            }
        }
    }
}
