/*
 * Code-behind for a WPF window with no logic beyond loading its XAML.
 */
using System.Windows;

namespace NorroRa.Pages
    {
    /// <summary>
    /// ProfileCreationDialogView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProfileCreationDialogView : Window
        {
        public ProfileCreationDialogView( )
            {
            // Creates the controls declared in the paired XAML markup.
            this.InitializeComponent( );
            }
        }
    }
