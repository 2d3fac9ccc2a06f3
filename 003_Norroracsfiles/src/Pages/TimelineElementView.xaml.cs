/*
 * Code-behind for a user control that loads its XAML layout and is typed as an
 * ITaskHolderViewContainer.
 */
using System.Windows;
using System.Windows.Controls;
using NorroRa.Models;

namespace NorroRa.Pages
{
  /// <summary>
  /// Interaction logic for TimelineElementView.xaml
  /// </summary>
  public partial class TimelineElementView : UserControl, ITaskHolderViewContainer
  {
    public TimelineElementView()
    {
      // Builds the XAML-declared controls; named elements stay null until this call.
      InitializeComponent();
    }
  }
}
