/*
 * Keeps a stack of sub windows that show running timelines: one main visualizer per
 * TimelinePlayer, and one window per active RecurringElementInstancePlayer. Each visualizer is
 * built by its factory, wrapped in a SubWindowViewModel and added through AddSubWindow. Windows
 * are created by ShowTimelinePlayer, by ShowTaskHolderPlayer or by an instance-started event, and
 * they are closed in response to stop, complete, delete, disable and shutdown events from the
 * event aggregator. Every lookup scans SubWindows by Content type and player reference, so that
 * collection is the only record of which visualizers exist. Display options are read from global
 * settings during construction, and each UI toggle writes back to those settings and publishes
 * GlobalSettingsChangedEvent.
 */
using SELDAZO.Validation;
using Stylet;
using System;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Pages.TimelineVisualizer;

namespace NorroRa.Pages {
    /// <summary>
    /// Receives aggregator events from the moment the constructor subscribes it until OnClose
    /// unsubscribes it.
    /// </summary>
    public class TimelineVisualizerViewModel : WindowStackViewModel,
        IHandle<TimelinePlayerStartedEvent>,
        IHandle<TimelinePlayerStoppedEvent>,
        IHandle<TimelinePlayerRecurringElementInstanceStartedEvent>,
        IHandle<TimelinePlayerRecurringElementInstanceCompleteEvent>,
        IHandle<TimelinePlayerRecurringElementInstanceTaskPlayerChangedEvent>,
        IHandle<DeleteRecurringElementEvent>,
        IHandle<RecurringElementIsEnabledChangedEvent>,
        IHandle<SystemRequestShutDownEvent>
    {
        private IEventAggregator eventAggregator;
        private GlobalSettingsManager globalSettingsManager;
        private ITimelineMainTimelineVisualizerFactory timelineMainTimelineVisualizerFactory;
        private ITimelineElementInstanceVisualizerFactory timelineElementInstanceVisualizerFactory;

        private Color _backgroundColor = Colors.Aqua;
        /// <summary>
        /// Starts as true, but LoadGlobalSettings overwrites it during construction.
        /// </summary>
        private bool _isClickthrough = true;

        public CustomBackgroundColorManager CustomBackgroundColorManager { get; set; }


        private WindowStackViewModel _windowStack;
        public WindowStackViewModel WindowStack
        {
            get => _windowStack;
            set => SetAndNotify(ref _windowStack, value);
        }


        private bool _isTopmost;

        /// <summary>
        /// The setter calls OnIsTopmostChanged even when the value is unchanged, so every
        /// assignment pushes the flag onto every current sub window.
        /// </summary>
        public bool IsTopmost
        {
            get => _isTopmost;
            set
            {
                SetAndNotify(ref _isTopmost, value);
                OnIsTopmostChanged();
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetAndNotify(ref _backgroundColor, value);
        }

        public bool IsClickthrough
        {
            get => _isClickthrough;
            set => SetAndNotify(ref _isClickthrough, value);
        }


        private bool _isDropShadowEnabled;
        public bool IsDropShadowEnabled
        {
            get => _isDropShadowEnabled;
            set => SetAndNotify(ref _isDropShadowEnabled, value);
        }


        

        


        /// <summary>
        /// Subscription happens before settings load. CustomBackgroundColorManager must be assigned
        /// before LoadGlobalSettings runs, because that method writes the stored opacities into it.
        /// </summary>
        public TimelineVisualizerViewModel(
                IWindowManager windowManager, 
                IEventAggregator eventAggregator, 
                GlobalSettingsManager globalSettingsManager,
                CustomBackgroundColorManager customBackgroundColorManager, 
                ITimelineMainTimelineVisualizerFactory timelineMainTimelineVisualizerFactory,
                ITimelineElementInstanceVisualizerFactory timelineElementInstanceVisualizerFactory,
                ISubWindowFactory subWindowFactory
            )
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.eventAggregator.Subscribe(this);
            this.globalSettingsManager = globalSettingsManager;
            CustomBackgroundColorManager = customBackgroundColorManager;
            this.timelineMainTimelineVisualizerFactory = timelineMainTimelineVisualizerFactory;
            this.timelineElementInstanceVisualizerFactory = timelineElementInstanceVisualizerFactory;
            this.subWindowFactory = subWindowFactory;
            LoadGlobalSettings();
        }

        /// <summary>
        /// Copies the persisted visualizer options into the view model. Setting IsTopmost here also
        /// walks SubWindows through OnIsTopmostChanged.
        /// </summary>
        private void LoadGlobalSettings()
        {
            IsClickthrough = globalSettingsManager.Settings.TimelineVisualizerIsClickthrough;
            IsTopmost = globalSettingsManager.Settings.TimelineVisualizerIsStayOnTopEnabled;
            IsDropShadowEnabled = globalSettingsManager.Settings.TimelineVisualizerIsDropShadowEnabled;
            CustomBackgroundColorManager.BackgroundOpacity = globalSettingsManager.Settings.TimelineVisualizerBackgroundOpacity;   
            CustomBackgroundColorManager.BorderOpacity = globalSettingsManager.Settings.TimelineVisualizerBorderOpacity;
            SelectedExpandDirection = globalSettingsManager.Settings.TimelineVisualizerExpandDirection;
            SelectedSubWindowPlacement = globalSettingsManager.Settings.TimelineVisualizerTaskPlacement;
        }
        #region Timeline Player Visualizers 


        /// <summary>
        /// A null player is ignored. Both initializers skip windows that already exist, so calling
        /// this again for the same player adds only the instances that are missing.
        /// </summary>
        public void ShowTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            if (timelinePlayer == null) { return; }

            InitializeMainTimelineVisualizer(timelinePlayer);
            InitializeRecurringElementInstancePlayers(timelinePlayer);
        }

        // Public method for showing a task group player
        public void ShowTaskHolderPlayer(TaskHolderPlayer taskHolderPlayer)
        {
            if (taskHolderPlayer == null) { return; }

            // If the holder's parent element player is the timeline's current element player, the
            // main visualizer already shows it, so only the main window is ensured. Otherwise a
            // new instance window is created only when no window for this timeline already holds
            // that same player.
            ITimelineElementPlayer parentTimelineElementPlayer = taskHolderPlayer.ParentTimelineElementPlayer;

            TimelinePlayer parentTimelinePlayer = parentTimelineElementPlayer.ParentTimelinePlayer;
            if(parentTimelinePlayer.CurrentTimelineElementPlayer == parentTimelineElementPlayer)
            {
                InitializeMainTimelineVisualizer(parentTimelinePlayer);
                return;
            }

            bool alreadyExists = false;
            // Only windows belonging to the same timeline player are searched, and the match is by
            // reference to the parent element player.
            if (TryGetActiveRecurringElementSubWindowsForTimelinePlayer(parentTimelinePlayer, out List<SubWindowViewModel> subWindows))
            {
                if(subWindows.FirstOrDefault(x=> x.Content is TimelineRecurringElementInstanceVisualizerViewModel vm && vm.RecurringElementInstancePlayer == parentTimelineElementPlayer) != null)
                {
                    alreadyExists = true;
                }
            }

            if(!alreadyExists)
            {
                // A parent player of any other type gets no window.
                if (parentTimelineElementPlayer is RecurringElementInstancePlayer instancePlayer)
                {
                    CreateRecurringElementInstancePlayer(instancePlayer);
                }
            }
        }
        #region Show Functions 
        /// <summary>
        /// The lookup keeps this at one main visualizer per timeline player; a repeated call
        /// returns without creating anything.
        /// </summary>
        private void InitializeMainTimelineVisualizer(TimelinePlayer timelinePlayer)
        {
            if (TryGetMainTimelineVisualizerSubWindow(timelinePlayer, out SubWindowViewModel subWindow)) { return; }

            // Create Main Visualizer
            CreateMainTimelineVisualizer(timelinePlayer);
        }

        private void InitializeRecurringElementInstancePlayers(TimelinePlayer timelinePlayer)
        {
            // The list from the player is trimmed in place. Example: the active instances are [A,
            // B, C] and a window exists for B; B is removed, and windows are created for A and C
            // only.
            List<RecurringElementInstancePlayer> instancePlayers = timelinePlayer.GetActiveRecurringElementInstancePlayers();
            // Remove any that already exist
            if (TryGetActiveRecurringElementSubWindowsForTimelinePlayer(timelinePlayer, out List<SubWindowViewModel> subWindows))
            {
                foreach (SubWindowViewModel subWindow in subWindows)
                {
                    // This direct cast holds because the lookup only returns windows whose Content
                    // is this visualizer type.
                    TimelineRecurringElementInstanceVisualizerViewModel tvvm = (TimelineRecurringElementInstanceVisualizerViewModel)subWindow.Content;
                    instancePlayers.Remove(tvvm.RecurringElementInstancePlayer);
                }
            }

            foreach (var instancePlayer in instancePlayers)
            {
                CreateRecurringElementInstancePlayer(instancePlayer);
            }
        }

        /// <summary>
        /// Builds an instance visualizer, links it to both its timeline player and its instance
        /// player, and makes this view model its parent. ConductWith ties the visualizer's
        /// lifecycle to the sub window. AttemptClose is forwarded to the window's RequestClose. The
        /// window inherits the current topmost state and starts at its minimum height. Content is
        /// assigned only after sizing, and then the window joins the stack.
        /// </summary>
        private void CreateRecurringElementInstancePlayer(RecurringElementInstancePlayer instancePlayer)
        {
            SubWindowViewModel subWindow = subWindowFactory.CreateSubWindow();

            var visualizerViewModel = timelineElementInstanceVisualizerFactory.CreateTimelineElementInstanceVisualizer();
            visualizerViewModel.SetTimelinePlayer(instancePlayer.ParentTimelinePlayer);
            visualizerViewModel.SetRecurringElementInstancePlayer(instancePlayer);
            visualizerViewModel.SetParentContainer(this);

            visualizerViewModel.ConductWith(subWindow);
            visualizerViewModel.AttemptClose += () => subWindow.RequestClose();
            subWindow.IsTopmost = IsTopmost;

            // These size assignments do not raise SizeChangedManually, because a new window is not
            // in a manual resize.
            subWindow.MinWidth = visualizerViewModel.MinWidth;
            subWindow.MinHeight = visualizerViewModel.MinHeight;
            subWindow.Height = subWindow.MinHeight;
            subWindow.Content = visualizerViewModel;
            AddSubWindow(subWindow);
        }

        /// <summary>
        /// Follows the same steps as CreateRecurringElementInstancePlayer, but sets only the
        /// timeline player, because the main visualizer follows the whole timeline rather than one
        /// instance.
        /// </summary>
        private void CreateMainTimelineVisualizer(TimelinePlayer timelinePlayer)
        {
            SubWindowViewModel subWindow = subWindowFactory.CreateSubWindow();

            var visualizerViewModel = timelineMainTimelineVisualizerFactory.CreateTimelineMainTimelineVisualizer();
            visualizerViewModel.SetTimelinePlayer(timelinePlayer);
            visualizerViewModel.SetParentContainer(this);

            visualizerViewModel.ConductWith(subWindow);
            visualizerViewModel.AttemptClose += () => subWindow.RequestClose();
            subWindow.IsTopmost = IsTopmost;

            subWindow.MinWidth = visualizerViewModel.MinWidth;
            subWindow.MinHeight = visualizerViewModel.MinHeight;
            subWindow.Height = subWindow.MinHeight;
            subWindow.Content = visualizerViewModel;
            AddSubWindow(subWindow);
        }
        #endregion

        #endregion

        /// <summary>
        /// Keeps every sub window's topmost state equal to this view model's, including windows
        /// created earlier.
        /// </summary>
        private void OnIsTopmostChanged()
        {
            foreach (var subWindow in SubWindows)
            {
                subWindow.IsTopmost = IsTopmost;
            }
        }
        #region UI
        /// <summary>
        /// Flips the flag, which the IsTopmost setter spreads to all windows, then persists it and
        /// announces the settings change.
        /// </summary>
        public void ToggleIsTopmost()
        {
            IsTopmost = !IsTopmost;

            globalSettingsManager.Settings.TimelineVisualizerIsStayOnTopEnabled = IsTopmost;
            eventAggregator.Publish(new GlobalSettingsChangedEvent());
        }

        /// <summary>
        /// Persists the new drop shadow state and announces it in the same way as ToggleIsTopmost.
        /// </summary>
        public void ToggleDropShadow()
        {
            IsDropShadowEnabled = !IsDropShadowEnabled;

            globalSettingsManager.Settings.TimelineVisualizerIsDropShadowEnabled = IsDropShadowEnabled;
            eventAggregator.Publish(new GlobalSettingsChangedEvent());
        }

        /// <summary>
        /// Both opacities are rounded before they are stored. Example: 0.456 becomes 0.46, so the
        /// persisted value and the bound value stay equal. Math.Round uses banker's rounding by
        /// default.
        /// </summary>
        public void OnBackgroundOpacityChanged()
        {
            // Round to 2 decimals
            CustomBackgroundColorManager.BackgroundOpacity = (float)Math.Round(CustomBackgroundColorManager.BackgroundOpacity,2);
            CustomBackgroundColorManager.BorderOpacity = (float)Math.Round(CustomBackgroundColorManager.BorderOpacity,2);

            globalSettingsManager.Settings.TimelineVisualizerBackgroundOpacity = CustomBackgroundColorManager.BackgroundOpacity;
            globalSettingsManager.Settings.TimelineVisualizerBorderOpacity = CustomBackgroundColorManager.BorderOpacity;
            eventAggregator.Publish(new GlobalSettingsChangedEvent());
        }


        #endregion
        #region Timeline Player Event Receivers
        private void OnTimelinePlayerStarted(TimelinePlayer timelinePlayer)
        {
            
        }

        /// <summary>
        /// Matches any window whose content exposes this TimelinePlayer, whether main or instance.
        /// If those windows are all the windows in the stack, the whole view closes instead of
        /// closing them one by one. Example: three windows, all for the stopped player, close the
        /// view; two out of three close just those two.
        /// </summary>
        private void OnTimelinePlayerStopped(TimelinePlayer timelinePlayer)
        {
            if (TryGetActiveSubWindowsForTimelinePlayer(timelinePlayer,out List<SubWindowViewModel> subWindows))
            {
                if(subWindows.Count == SubWindows.Count)// If we're closing all subwindows, it represents entire timeline ending "stopped" case.
                {
                    RequestClose();
                    return;
                }

                foreach (var subWindow in subWindows)
                {
                    subWindow.Close();
                }
            }
        }

        /// <summary>
        /// Closes every instance window whose player was spawned from this recurring element.
        /// Windows from any timeline are included.
        /// </summary>
        private void RemoveRecurringElementInstancePlayersWithRecurringElement(RecurringElement recurringElement)
        {
            if (TryGetActiveRecurringElementInstanceSubWindowsFromRecurringElement(recurringElement,out List<SubWindowViewModel> subWindows))
            {
                foreach (var subWindow in subWindows)
                {
                    subWindow.Close();
                }
            }
        }

        /// <summary>
        /// Used when user wants to close this window. Does not shut TimelineElementManager or TimelinePlayers
        /// </summary>
        public void Close()
        {
            this.RequestClose();
        }
        /// <summary>
        /// Unsubscribing before the base close stops the view from reacting to later timeline
        /// events once it is gone.
        /// </summary>
        protected override void OnClose()
        {
            eventAggregator.Unsubscribe(this);
            base.OnClose();
        }
        #endregion
        #region Get Active Subwindow 
        private bool TryGetActiveRecurringElementSubWindowsForTimelinePlayer(TimelinePlayer timelinePlayer, out List<SubWindowViewModel> activeRecurringElements)
        {
            // Keeps only instance visualizers whose TimelinePlayer is this same reference. The
            // result is an empty list when none match, and the return value is true only when at
            // least one window was found.
            activeRecurringElements = SubWindows.Where(x => x.Content is TimelineRecurringElementInstanceVisualizerViewModel vm && vm.TimelinePlayer == timelinePlayer)?.ToList() ?? new List<SubWindowViewModel>();
            return activeRecurringElements.Count > 0;
        }

        private bool TryGetActiveSubWindowsForTimelinePlayer(TimelinePlayer timelinePlayer, out List<SubWindowViewModel> activeSubWindows)
        {
            // Matches any content implementing IHaveTimelinePlayer, so main and instance
            // visualizers are collected together.
            activeSubWindows = SubWindows.Where(x => x.Content is IHaveTimelinePlayer player && player.TimelinePlayer == timelinePlayer)?.ToList() ?? new List<SubWindowViewModel>();
            return activeSubWindows.Count > 0;
        }

        private bool TryGetActiveRecurringElementInstanceSubWindowsFromRecurringElement(RecurringElement recurringElement, out List<SubWindowViewModel> activeSubWindows)
        {
            // Follows each instance visualizer through its instance player and element player to
            // the recurring element, and compares that element by reference.
            activeSubWindows = SubWindows.Where(x => x.Content is TimelineRecurringElementInstanceVisualizerViewModel vm && vm.RecurringElementInstancePlayer.recurringElementPlayer.recurringElement == recurringElement).ToList();
            return activeSubWindows.Count > 0;
        }

        private bool TryGetRecurringElementInstanceVisualizerSubWindow(RecurringElementInstancePlayer instancePlayer,out SubWindowViewModel subWindow)
        {
            // Returns the first window whose instance player is this exact reference, or null with
            // false.
            subWindow = SubWindows.FirstOrDefault(v => 
                v.Content is TimelineRecurringElementInstanceVisualizerViewModel vm && vm.RecurringElementInstancePlayer == instancePlayer);
            return subWindow != null;
        }

        private bool TryGetMainTimelineVisualizerSubWindow(TimelinePlayer timelinePlayer, out SubWindowViewModel subWindow)
        {
            // There is at most one window per timeline player here, because
            // InitializeMainTimelineVisualizer checks this lookup before creating a window.
            subWindow = SubWindows.FirstOrDefault(x => x.Content is TimelineMainTimelineVisualizerViewModel vm && vm.TimelinePlayer == timelinePlayer);
            return subWindow != null;
        }

        #endregion

        #region Change settings from MainWindowView samples 
        /// <summary>
        /// The string must parse to a SubWindowPlacement name. Enum.TryParse is case-sensitive here
        /// and also accepts numeric strings. An unparseable string leaves the placement, the
        /// settings and the aggregator untouched.
        /// </summary>
        public void SetTaskPlacement(string placement)
        {
            if (Enum.TryParse(placement, out WindowStackViewModel.SubWindowPlacement selectedPlacement))
            {
                SelectedSubWindowPlacement = selectedPlacement;
                globalSettingsManager.Settings.TimelineVisualizerTaskPlacement = SelectedSubWindowPlacement;
                eventAggregator.Publish(new GlobalSettingsChangedEvent());
            }
        }

        /// <summary>
        /// Parses the expand direction with the same rules as SetTaskPlacement, then applies it,
        /// persists it and announces it.
        /// </summary>
        public void SetExpandDirection(string direction)
        {
            if (Enum.TryParse(direction, out WindowStackViewModel.ExpandDirection selectedDirection))
            {
                SelectedExpandDirection = selectedDirection;
                globalSettingsManager.Settings.TimelineVisualizerExpandDirection = SelectedExpandDirection;
                eventAggregator.Publish(new GlobalSettingsChangedEvent());
            }
        }
        #endregion

        #region Event handling
        public void Handle(TimelinePlayerStartedEvent message)
        {
            if (message.timelinePlayer == null) { return; }
            OnTimelinePlayerStarted(message.timelinePlayer);
        }

        public void Handle(TimelinePlayerStoppedEvent message)
        {
            if (message.timelinePlayer == null) { return; }
            OnTimelinePlayerStopped(message.timelinePlayer);
        }

        /// <summary>
        /// The lookup stops a second window for an instance that ShowTimelinePlayer or
        /// ShowTaskHolderPlayer has already shown.
        /// </summary>
        public void Handle(TimelinePlayerRecurringElementInstanceStartedEvent message)
        {

            // If visualizer for this instance exists, return
            if (TryGetRecurringElementInstanceVisualizerSubWindow(message.recurringElementInstancePlayer,out SubWindowViewModel _))
            { return; }

            CreateRecurringElementInstancePlayer(message.recurringElementInstancePlayer);
        }

        /// <summary>
        /// Only the window for this exact instance player closes; other instances of the same
        /// element stay open.
        /// </summary>
        public void Handle(TimelinePlayerRecurringElementInstanceCompleteEvent message)
        {
            if(TryGetRecurringElementInstanceVisualizerSubWindow(message.recurringElementInstancePlayer, out SubWindowViewModel subWindow))
            {
                subWindow.Close();
            }
        }

        /// <summary>
        /// The visualizer refreshes its own displayed element info; the window itself is not
        /// rebuilt.
        /// </summary>
        public void Handle(TimelinePlayerRecurringElementInstanceTaskPlayerChangedEvent message)
        {
            if (TryGetRecurringElementInstanceVisualizerSubWindow(message.recurringElementInstancePlayer, out SubWindowViewModel subWindow))
            {
                var visualizer = (TimelineRecurringElementInstanceVisualizerViewModel)subWindow.Content;
                visualizer.UpdateElementInfo();
            }
        }

        public void Handle(DeleteRecurringElementEvent message)
        {
            RemoveRecurringElementInstancePlayersWithRecurringElement(message.recurringElement);
        }

        /// <summary>
        /// Only disabling removes windows; enabling an element does nothing here.
        /// </summary>
        public void Handle(RecurringElementIsEnabledChangedEvent message)
        {
            if(!message.recurringElement.IsEnabled)
            {
                RemoveRecurringElementInstancePlayersWithRecurringElement(message.recurringElement);
            }
        }

        /// <summary>
        /// A system shutdown closes the whole visualizer view, including all its sub windows.
        /// </summary>
        public void Handle(SystemRequestShutDownEvent message)
        {
            RequestClose();
        }
        #endregion
    }
}
