/*
 * Code-behind for the timeline create-or-rename dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class TimelineCreationDialogView : UserControl
    {
        public TimelineCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
