using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class TaskCategoryCreationDialogView : UserControl
    {
        public TaskCategoryCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
