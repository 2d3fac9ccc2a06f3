// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Stylet
{
    public interface IWindowManager
    {
        /// <summary>Shows the view for viewModel in a modal window and returns its dialog result.</summary>
        bool? ShowDialog(object viewModel);

        /// <summary>Shows the view for viewModel in a window, without waiting.</summary>
        void ShowWindow(object viewModel);
    }

    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object viewModel)
        {
            Window window = CreateWindow(viewModel, true);
            Window owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            if (owner != null)
            {
                window.Owner = owner;
            }
            return window.ShowDialog();
        }

        public void ShowWindow(object viewModel)
        {
            // A screen already shown in an open window is made visible again rather than shown twice.
            Window shownIn = (viewModel as Screen)?.Window;
            if (shownIn != null)
            {
                if (shownIn.WindowState == WindowState.Minimized)
                {
                    shownIn.WindowState = WindowState.Normal;
                }
                shownIn.Show();
                return;
            }
            CreateWindow(viewModel, false).Show();
        }

        private static Window CreateWindow(object viewModel, bool modal)
        {
            UIElement view = ViewLocator.CreateViewForModel(viewModel);
            Window window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, DataContext = viewModel };
                window.WindowStartupLocation = modal ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                if (viewModel.GetType().GetProperty("Title") != null)
                {
                    window.SetBinding(Window.TitleProperty, new Binding("Title"));
                }
            }
            if (viewModel is Screen screen)
            {
                screen.AttachWindow(window, modal);
            }
            return window;
        }
    }

    /// <summary>Finds and builds the view of a view model: Namespace.FooViewModel is shown by Namespace.FooView.</summary>
    public static class ViewLocator
    {
        public static Type LocateViewType(Type viewModelType)
        {
            const string suffix = "ViewModel";
            string modelName = viewModelType.FullName;
            if (!modelName.EndsWith(suffix, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"Cannot find a view for {modelName}: its name does not end in {suffix}.");
            }
            string viewName = modelName.Substring(0, modelName.Length - suffix.Length) + "View";
            Type viewType = viewModelType.Assembly.GetType(viewName);
            if (viewType == null || !typeof(UIElement).IsAssignableFrom(viewType))
            {
                throw new InvalidOperationException($"Cannot find a view {viewName} for {modelName} in {viewModelType.Assembly.GetName().Name}.");
            }
            return viewType;
        }

        /// <summary>Creates the view for viewModel and sets its DataContext to viewModel.</summary>
        public static UIElement CreateViewForModel(object viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            UIElement view = (UIElement)Activator.CreateInstance(LocateViewType(viewModel.GetType()));
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
            }
            return view;
        }
    }
}
