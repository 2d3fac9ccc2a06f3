/*
 * Lays out a stack of sub-windows that grows downward from its last element. The last sub-window
 * sits at the stack's top, and earlier ones follow below it, each separated by the stack's gap.
 * Initialization, width changes and repositioning around a chosen sub-window all set the other
 * windows' positions and then recompute the stack's height and top.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorroRa.Pages.WindowStack
{
    public class ExpandDownwardPlacementStrategy : ISubWindowPlacementStrategy
    {
        public void InitializeSubWindowPositions(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows)
        {
            if(subWindows.Count <= 0)
                return;

            // Example: heights 50, 30 and 40 for indices 0 to 2, gap 10 and stack top 100 give
            // index 2 a top of 100, index 1 a top of 150 and index 0 a top of 190.
            SubWindowViewModel lastSubWindow = subWindows[subWindows.Count - 1];
            lastSubWindow.Top = windowStack.Top;
            lastSubWindow.Left = windowStack.Left;
            lastSubWindow.Width = windowStack.Width;
            int startTop = lastSubWindow.Top;

            for(int index = subWindows.Count - 2; index >= 0; index--)
            {
                SubWindowViewModel subWindow = subWindows[index];
                startTop += subWindows[index+1].Height + windowStack.Gap;
                subWindow.Top = startTop;
                subWindow.Left = windowStack.Left;
                subWindow.Width = windowStack.Width;
            }

            CalculateSizeAndRepositionWindowStack(windowStack, subWindows);
        }

        /// <summary>
        /// The relative sub-window's width is copied to every other sub-window and to the stack
        /// before positions are redone.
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

            // Sub-windows after the relative one are placed above it: each top is the previous top
            // minus the gap and the window's own height.
            for(int index = relativeSubWindowIndex + 1; index < subWindows.Count; index++)
            {
                SubWindowViewModel subWindow = subWindows[index];
                relativeTop -= (gap + subWindow.Height);
                subWindow.Top = relativeTop; 
                subWindow.Left = relativeLeft;
            }

            //Reset to default, then go backwards
            relativeTop = relativeSubWindow.Top;
            // Sub-windows before it go below: each top is the next window's top plus that window's
            // height and the gap.
            for(int index = relativeSubWindowIndex - 1; index >= 0; index--)
            {
                SubWindowViewModel subWindow = subWindows[index];
                relativeTop += gap + subWindows[index+1].Height;
                subWindow.Top = relativeTop;
                subWindow.Left = relativeLeft;
            }

            windowStack.Left = relativeLeft;
            CalculateSizeAndRepositionWindowStack(windowStack, subWindows);
        }

        public void CalculateSizeAndRepositionWindowStack(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows)
        {  
            // With no sub-windows in the stack, its height becomes zero and Top is left as it is.
            if(windowStack.SubWindows.Count <= 0)
            {
                windowStack.Height = 0;
                return;
            }

            int calculatedHeight = 0;
            for(int index = 0; index < subWindows.Count; index++)
                calculatedHeight += subWindows[index].Height;

            // n windows have n−1 gaps, so heights 50, 30 and 40 with gap 10 give 140.
            calculatedHeight += windowStack.Gap * (subWindows.Count - 1);
            windowStack.Height = calculatedHeight;

            // The last sub-window is the highest one, so its top becomes the stack's top.
            if(subWindows.Count > 0)
                windowStack.Top = subWindows[subWindows.Count-1].Top;
        }
    }
}
