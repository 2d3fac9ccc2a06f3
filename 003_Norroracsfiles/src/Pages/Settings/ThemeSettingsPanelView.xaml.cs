/*
 * Code-behind for the theme settings panel, a WPF UserControl whose constructor only loads its
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Interaction logic for ThemeSettingsPanelView.xaml
    /// </summary>
    public partial class ThemeSettingsPanelView : UserControl
    {
        public ThemeSettingsPanelView()
        {
            // Builds the controls declared in the paired XAML; without this call the panel shows
            // nothing.
            InitializeComponent();
        }
    }
}
