using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Interaction logic for RecurringTasksSectionView.xaml
    /// </summary>
    public partial class RecurringTaskSectionView : UserControl
    {
        public RecurringTaskSectionView()
        {
            // Builds the visual tree declared in the matching XAML file.
            InitializeComponent();
        }
    }
}
