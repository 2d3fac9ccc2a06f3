/*
 * Forces an element to look up its resources again whenever the attached ThemeInfo value changes.
 * The ThemeInfo itself is never read; only the change matters.
 */
using System.Windows;

namespace NorroRa.WPF.Utilities
{
    public static class TrayIconUtil
    {
        #region RefreshResoucesOnThemeChange

        public static readonly DependencyProperty RefreshResoucesOnThemeChangeProperty =
            DependencyProperty.RegisterAttached(
                "RefreshResoucesOnThemeChange",
                typeof(ThemeInfo),
                typeof(TrayIconUtil),
                new UIPropertyMetadata(OnRefreshResoucesOnThemeChangeChanged));

        public static ThemeInfo GetRefreshResoucesOnThemeChange(FrameworkElement obj)
        { return (ThemeInfo)obj.GetValue(RefreshResoucesOnThemeChangeProperty); }
        public static void SetRefreshResoucesOnThemeChange(FrameworkElement obj, ThemeInfo value)
        { obj.SetValue(RefreshResoucesOnThemeChangeProperty, value); }

        private static void OnRefreshResoucesOnThemeChangeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                // Clearing Resources and assigning the same dictionary back makes WPF treat the
                // resources as replaced. Resource references on the element and its children are
                // then resolved again.
                ResourceDictionary resourceDictionary = element.Resources;
                element.Resources = null;
                element.Resources = resourceDictionary;
            }
        }

        #endregion
    }
}
