using System.Windows.Controls;

namespace NorroRa.Pages
{
	public partial class RenameTaskHistoryEntryDialogView : UserControl
	{
		public RenameTaskHistoryEntryDialogView()
		{
			InitializeComponent();
		}
	}
}
