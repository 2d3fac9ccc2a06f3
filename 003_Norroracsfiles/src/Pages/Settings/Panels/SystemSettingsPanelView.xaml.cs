/*
 * Code-behind for the system settings panel; it only loads its XAML.
 */
namespace NorroRa.Pages
{
    public partial class SystemSettingsPanelView : SettingsPanelView
    {
        public SystemSettingsPanelView()
        {
            InitializeComponent();
        }
    }
}
