using System.Windows;
using System.Windows.Controls;
using NorroRa.Models;
using static NorroRa.Models.Settings;

namespace NorroRa.Pages
{
	public partial class TaskDurationListView : ContentControl
	{
		public TaskDurationListView()
		{
		}		
	}
}
