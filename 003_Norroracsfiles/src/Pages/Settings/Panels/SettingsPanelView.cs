/*
 * Empty WPF user control that has only a parameterless constructor.
 */
using Stylet;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    public class SettingsPanelView : UserControl
    {
        public SettingsPanelView()
        {
        }
    }
}
