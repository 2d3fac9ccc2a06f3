using System.Windows;
using System.Windows.Controls;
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
  }
}
