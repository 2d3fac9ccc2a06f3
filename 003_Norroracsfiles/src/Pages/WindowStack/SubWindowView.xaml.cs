using System.Windows;

namespace NorroRa.Pages;

public partial class SubWindowView : Window
{
	public SubWindowView()
	{
		this.InitializeComponent();
	}
}
