using System.Windows;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Interaction logic for GlobalSettingsView.xaml
    /// </summary>
    public partial class GlobalSettingsView : Window
    {
        public GlobalSettingsView()
        {
            // Builds the window from its XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
