/*
 * Code-behind for the license key entry dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class LicenseRegistrationEntryDialogView : UserControl
    {
        public LicenseRegistrationEntryDialogView()
        {
            InitializeComponent();
        }
    }
}
