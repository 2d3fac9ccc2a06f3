using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            // Must run before any element named in the XAML is accessed.
            InitializeComponent();
        }
    }
}
