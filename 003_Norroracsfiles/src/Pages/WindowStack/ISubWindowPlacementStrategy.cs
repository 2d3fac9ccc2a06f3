using System.Collections.Generic;

namespace NorroRa.Pages.WindowStack
{
    /// <summary>
    /// Every member receives the window stack and the sub window list as arguments, so one strategy
    /// can serve several stacks. In the relative methods, relativeSubWindow is the window the
    /// listed sub windows are resized or positioned against.
    /// </summary>
    public interface ISubWindowPlacementStrategy
    {
        /// <summary>
        /// Initialize the sub window positions with best-effort consideration of other sub windows' positions
        /// In effect, calls Reposition/Resize SubWindowsRelativeTo for all
        /// of the relevant sub windows in the container in a specific pattern.
        /// 
        /// This is meant to be stateful and not needing to be called when new information is known.
        /// If you want to recalculate the sizes and positions of all sub windows again, its best to call <see cref="CalculateSizeAndRepositionWindowStack"/>
        /// </summary>
        void InitializeSubWindowPositions(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows);

        /// <summary>
        /// Calls Resize SubWindowsRelativeTo for all specified visible sub windows 
        /// </summary>
        void ResizeSubWindowsRelativeTo(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows, SubWindowViewModel relativeSubWindow);

        /// <summary>
        /// Calls Reposition SubWindowsRelativeTo for all specified sub windows 
        /// </summary>
        void PositionSubWindowsRelativeTo(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows, SubWindowViewModel relativeSubWindow);

        /// <summary>
        /// Update the size of the window stack from the top down
        /// </summary>
        void CalculateSizeAndRepositionWindowStack(WindowStackViewModel windowStack, List<SubWindowViewModel> subWindows);
    }
}
