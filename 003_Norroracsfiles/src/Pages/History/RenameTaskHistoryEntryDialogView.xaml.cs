/*
 * Code-behind of a dialog window; it only loads its XAML.
 */
using System.Windows;

namespace NorroRa.Pages
{
	public partial class RenameTaskHistoryEntryDialogView : Window
	{
		public RenameTaskHistoryEntryDialogView()
		{
			InitializeComponent();
		}
	}
}
