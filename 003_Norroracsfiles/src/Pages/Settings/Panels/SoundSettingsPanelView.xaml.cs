/*
 * Code-behind for the sound settings panel; it only loads its XAML.
 */
namespace NorroRa.Pages
{
    public partial class SoundSettingsPanelView : SettingsPanelView
    {
        public SoundSettingsPanelView()
        {
            InitializeComponent();
        }
    }
}
