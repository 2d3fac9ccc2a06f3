using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Simple wrapper class to use as the content for the task holder.
    /// </summary>
    public partial class TaskHolderView : Border
    {
        public TaskHolderView()
        {
            // Builds the Border's XAML-defined child content; required before use.
            InitializeComponent();
        }
    }
}
