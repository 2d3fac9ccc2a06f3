/*
 * WPF window code-behind whose only work is loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroRa.Pages;

public partial class TimelineVisualizerView : Window
{
	public TimelineVisualizerView()
	{
		this.InitializeComponent();
	}
}
