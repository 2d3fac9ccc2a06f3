using System;
using System.Windows;
using System.Windows.Controls;

namespace NorroRa.Pages {
    public partial class TaskDurationSectionView : UserControl {
        public TaskDurationSectionView() {
            InitializeComponent();
        }

        private void OnDurationBarSizeChanged(object sender, SizeChangedEventArgs e) {
            // Tag is bound one way to the view model's DurationVisualizationSectionWidth.
            ((FrameworkElement)sender).SetCurrentValue(TagProperty, (float)Math.Max(0, e.NewSize.Width - 4));
        }
    }
}
