/*
 * Code-behind of a user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class RecurringElementView : UserControl
    {
        public RecurringElementView()
        {
            InitializeComponent();
        }
    }
}
