// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Stylet
{
    /// <summary>Attached property View.Model: a ContentControl shows the view of the view model set on it.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static void SetModel(DependencyObject element, object value)
        {
            element.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (!(element is ContentControl host))
            {
                return;
            }
            // A recycled item container gets the DisconnectedSource placeholder: treat it as no model.
            bool noModel = e.NewValue == null || e.NewValue == BindingOperations.DisconnectedSource;
            host.Content = noModel ? null : ViewLocator.CreateViewForModel(e.NewValue);
        }
    }
}
