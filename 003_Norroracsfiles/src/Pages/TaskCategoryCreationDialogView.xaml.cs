/*
 * Window code-behind for the task category creation dialog; it only loads its XAML.
 */
using System.Windows;

namespace NorroRa.Pages
{
    public partial class TaskCategoryCreationDialogView : Window
    {
        public TaskCategoryCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
