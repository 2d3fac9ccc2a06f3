/*
 * Code-behind of the creation dialog's control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class TaskHistoryEntryCreationDialogView : UserControl
    {
        public TaskHistoryEntryCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
