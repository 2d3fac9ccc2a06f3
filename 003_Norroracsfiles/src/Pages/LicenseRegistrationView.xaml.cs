/*
 * Code-behind for the license registration screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public partial class LicenseRegistrationView : UserControl
    {
        public LicenseRegistrationView()
        {
            InitializeComponent();
        }
    }
}
