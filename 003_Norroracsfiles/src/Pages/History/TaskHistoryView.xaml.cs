/*
 * Window code-behind that only loads its XAML-defined layout when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace NorroRa.Pages {
    public partial class TaskHistoryView : Window {
        public TaskHistoryView() {
            InitializeComponent();
        }
    }
}
