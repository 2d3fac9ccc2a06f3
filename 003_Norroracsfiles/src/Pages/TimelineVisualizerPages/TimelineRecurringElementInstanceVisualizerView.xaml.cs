/*
 * Code-behind for a Border-based WPF view whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class TimelineRecurringElementInstanceVisualizerView : Border
    {
        public TimelineRecurringElementInstanceVisualizerView()
        {
            InitializeComponent();
        }
    }
}
