/*
 * Window code-behind for the task creation dialog; it only loads its XAML.
 */
using System.Windows;

namespace NorroRa.Pages
{
    public partial class TaskCreationDialogView : Window
    {
        public TaskCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
