/*
 * Code-behind for the About dialog view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class AboutDialogView : UserControl
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
