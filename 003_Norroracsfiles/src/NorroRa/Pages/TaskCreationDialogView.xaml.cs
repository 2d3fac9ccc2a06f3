using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class TaskCreationDialogView : UserControl
    {
        public TaskCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
