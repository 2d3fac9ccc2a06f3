/*
 * Code-behind for the task duration list; the constructor only builds the content declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using NorroRa.Models;

namespace NorroRa.Pages
{
	public partial class TaskDurationListView : ContentControl
	{
		public TaskDurationListView()
		{
			InitializeComponent();
		}		
	}
}
