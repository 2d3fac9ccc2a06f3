/*
 * WPF window that loads its XAML content; its left-button handler lets the user drag the window.
 */
using System.Windows;
using System.Windows.Input;

namespace NorroRa.Pages;

public partial class SubWindowView : Window
{
	public SubWindowView()
	{
		this.InitializeComponent();
	}

	private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		this.DragMove();
	}
}
