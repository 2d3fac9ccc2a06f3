/*
 * WPF window code-behind whose only work is loading its XAML content.
 */
using System.Windows;

namespace NorroRa.Pages;

public partial class WindowStackView : Window
{
	public WindowStackView()
	{
		this.InitializeComponent();
	}
}
