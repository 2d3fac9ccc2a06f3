/*
 * Code-behind for a WPF view whose root is a Border; its constructor only loads the associated
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace NorroRa.Pages
{
    /// <summary>
    /// Interaction logic for TimelineMainTimelineVisualizerView.xaml
    /// </summary>
    public partial class TimelineMainTimelineVisualizerView : Border
    {
        public TimelineMainTimelineVisualizerView()
        {
            InitializeComponent();
        }
    }
}
