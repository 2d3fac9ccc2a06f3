/*
 * Code-behind for a WPF user control whose content all comes from XAML.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
    {
    /// <summary>
    /// ProfileView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProfileView : UserControl
        {
        public ProfileView( )
            {
            // Without this call the control shows none of its XAML content.
            this.InitializeComponent( );
            }
        }
    }
