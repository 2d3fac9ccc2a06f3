/*
 * Code-behind for a WPF user control that holds no logic of its own.
 */
using System.Windows.Controls;

namespace NorroRa.Pages
    {
    /// <summary>
    /// ProfileSelectionView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProfileSelectionView : UserControl
        {
        public ProfileSelectionView( )
            {
            // Loads the controls declared in the paired XAML markup.
            this.InitializeComponent( );
            }
        }
    }
