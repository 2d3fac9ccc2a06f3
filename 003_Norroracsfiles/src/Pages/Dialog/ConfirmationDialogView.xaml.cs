/*
 * A WPF window with no logic of its own; its layout comes from the paired XAML.
 */
namespace NorroRa.Pages {
    
    
    /// <summary>
    /// ConfirmationDialogView
    /// </summary>
    public partial class ConfirmationDialogView : System.Windows.Window {
        
        public ConfirmationDialogView() {
            // Builds the window from its XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
