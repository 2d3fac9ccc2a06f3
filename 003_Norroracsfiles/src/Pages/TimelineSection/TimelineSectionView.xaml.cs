/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Stylet;
using StyletIoC;

namespace NorroRa.Pages
{
    public partial class TimelineSectionView : UserControl
    {
        public TimelineSectionView()
        {
            InitializeComponent();
        }
    }
}
