/*
 * Records on each mouse press whether Ctrl is held, storing it on the view model before normal
 * mouse handling continues.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorroRa.WPF;
using NorroRa.WPF.Extensions;

namespace NorroRa.Pages
{
  public partial class TaskSectionView : UserControl
  {
    public TaskSectionView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The tunnelling preview pass sets the flag before child controls handle the click; a
    /// non-TaskSectionViewModel DataContext makes the cast throw.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      ((TaskSectionViewModel)DataContext).IsCtrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
      base.OnPreviewMouseDown(e);
    }
  }
}
