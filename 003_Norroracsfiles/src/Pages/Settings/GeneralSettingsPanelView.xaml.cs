/*
 * Code-behind for a WPF user control that only builds its XAML content.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
	public partial class GeneralSettingsPanelView : UserControl
	{
		public GeneralSettingsPanelView() {
			InitializeComponent();
		}
	}
}
