/*
 * Code-behind for the trial-code dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class ExtendTrialDialogView : UserControl
    {
        public ExtendTrialDialogView()
        {
            InitializeComponent();
        }
    }
}
