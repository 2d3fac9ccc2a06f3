/*
 * Runs the application as a single instance. A second start shuts itself down before building
 * anything. The first start builds the Stylet container, takes the shell view model from it, and
 * merges the shell's theme brushes into the application resources. It re-merges them whenever the
 * shell's Theme changes, then shows the shell window. On exit, the instance manager is cleaned up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ResourceGenerator;
using Stylet;
using NorroRa.Models;
using NorroRa.Pages;
using NorroRa.Startup;

namespace NorroRa
{
    public partial class App : Application, ISingleInstanceApp
    {
        private ShellViewModel shell;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (!MultipleApplicationInstanceManager.InitializeAsFirstInstance("norrora", this))
            {
                Shutdown();
                // Returning right after Shutdown keeps this instance from building a container or
                // opening a window.
                return;
            }

            StyletIoC.StyletIoCBuilder builder = ContainerConfiguration.CreateBuilder();
            // Bound as a singleton so every class that takes the manager from the container shares
            // one instance.
            builder.Bind<CustomBackgroundColorManager>().ToSelf().InSingletonScope();
            StyletIoC.IContainer container = builder.BuildContainer();
            shell = container.Get<ShellViewModel>();
            // Applied before the window is shown so the Brush_* resources exist when the views
            // first load.
            ApplyTheme();
            shell.PropertyChanged += OnShellPropertyChanged;
            container.Get<IWindowManager>().ShowWindow(shell);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            MultipleApplicationInstanceManager.Cleanup();
            base.OnExit(e);
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            MultipleApplicationInstanceManager.SignalSingleApplicationInstance();
            return true;
        }

        private void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShellViewModel.Theme))
            {
                ApplyTheme();
            }
        }

        // The views take their Brush_* resources from the theme of the shell
        private void ApplyTheme()
        {
            // Clearing first keeps exactly one generated dictionary merged; without it each theme
            // change would stack another one.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ResourceDictionaryGenerator.GenerateDarkThemeBrushResourceDictionary(shell.Theme.BackgroundColorHex, shell.Theme.ForegroundColorHex));
        }
    }
}
