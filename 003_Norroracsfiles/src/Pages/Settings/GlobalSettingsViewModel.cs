using Stylet;
using StyletIoC;

using NorroRa.Models;
using NorroRa.Events;

namespace NorroRa.Pages
{
    /// <summary>
    /// ViewModel class for the global settings window.
    /// </summary>
    public class GlobalSettingsViewModel : Screen
    {
        /// <summary>
        /// The window manager, sent thru dependency injection.
        /// Used for general window management actions.
        /// </summary>
        private IWindowManager windowManager;

        /// <summary>
        /// The event aggregator, sent thru dependency injection.
        /// Used for arbitrary events throughout the application.
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// The collection of settings panels.
        /// </summary>
        public BindableCollection<ISettingsPanel> SettingsPanels { get; set; } = new BindableCollection<ISettingsPanel>();

        /// <summary>
        /// General Settings panel view.
        /// </summary>
        public GeneralSettingsPanelViewModel GeneralSettings { get; }

        /// <summary>
        /// Theme Settings panel view.
        /// </summary>
        public ThemeSettingsPanelViewModel ThemeSettings { get; }

        /// <summary>
        /// Sound Settings panel view.
        /// </summary>
        public SoundSettingsPanelViewModel SoundSettings { get; }

        /// <summary>
        /// System Settings panel view.
        /// </summary>
        public SystemSettingsPanelViewModel SystemSettings { get; }

        /// <summary>
        /// The currently selected setting panel, the one currently displaying.
        /// </summary>
        private ISettingsPanel _selectedSettingsPanel;
        /// <summary>
        /// Assigning a different panel re-evaluates the apply button for it. Assigning the panel
        /// already selected does nothing, because SetAndNotify reports no change.
        /// </summary>
        public ISettingsPanel SelectedSettingsPanel
        {
            get
            {
                return _selectedSettingsPanel;
            }
            set
            {
                if (SetAndNotify(ref _selectedSettingsPanel, value))
                {
                    OnSelectedSettingsPanelChanged();
                }
            }
        }

        /// <summary>
        /// Whether or not to show the apply button in the UI or not.
        /// </summary>
        private bool _showApplyButton;
        public bool ShowApplyButton
        {
            get { return _showApplyButton; }
            set
            {
                SetAndNotify(ref _showApplyButton, value);
            }
        }

        /// <summary>
        /// Empty constructor for testing access with dummy settings panels.
        /// </summary>
        public GlobalSettingsViewModel() { }

        /// <summary>
        /// Constructor for using default.
        /// </summary>
        public GlobalSettingsViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, ThemeSettingsPanelViewModel themeSettings, GeneralSettingsPanelViewModel generalSettings, SoundSettingsPanelViewModel soundSettings, SystemSettingsPanelViewModel systemSettings)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;

            // Each panel is conducted with this screen, so Stylet activates, deactivates and
            // closes it along with the window. The order of the Add calls sets the display order.
            // Index 0 becomes the initial selection, which also computes the first apply-button
            // state, so all adds and subscriptions must come before it.
            GeneralSettings = generalSettings;
            GeneralSettings.ConductWith(this);
            SettingsPanels.Add(GeneralSettings);
            // All panels share one handler, but it only inspects the selected panel. Edits in a
            // panel that isn't shown leave the apply button untouched.
            GeneralSettings.SettingChanged += OnSettingChanged;

            ThemeSettings = themeSettings;
            ThemeSettings.ConductWith(this);
            SettingsPanels.Add(ThemeSettings);
            ThemeSettings.SettingChanged += OnSettingChanged;

            SoundSettings = soundSettings;
            SoundSettings.ConductWith(this);
            SettingsPanels.Add(SoundSettings);
            SoundSettings.SettingChanged += OnSettingChanged;

            SystemSettings = systemSettings;
            SystemSettings.ConductWith(this);
            SettingsPanels.Add(SystemSettings);
            SystemSettings.SettingChanged += OnSettingChanged;

            // Trigger a change in the currently selected settings panel.
            SelectedSettingsPanel = SettingsPanels[0];
        }

        /// <summary>
        /// Triggered whenever the selected settings panel changes.
        /// </summary>
        private void OnSelectedSettingsPanelChanged()
        {
            // Switching panels recomputes the apply button from the newly shown panel's state.
            OnSettingChanged();
        }

        /// <summary>
        /// Must be triggered whenever any setting in any settings panel is changed.
        /// </summary>
        private void OnSettingChanged()
        {
            // Apply is offered only when the shown panel differs from global settings and its
            // input is valid. SelectedSettingsPanel must be non-null here.
            if (SelectedSettingsPanel.MatchesGlobalSettings == false && SelectedSettingsPanel.AreSettingsValid == true)
            {
                ShowApplyButton = true;
            }
            else
            {
                ShowApplyButton = false;
            }
        }

        /// <summary>
        /// Apply the settings of the selected settings panel to the global settings.
        /// </summary>
        public void ApplySettings()
        {
            // Check if the values match the current values, if so no action needed, just return.
            if (SelectedSettingsPanel.MatchesGlobalSettings == true)
            {
                // Nothing differs, so no event is published.
                return;
            }

            // Check if the inputs are valid, if not also no action needed, just return.
            if (SelectedSettingsPanel.AreSettingsValid == false)
            {
                // Invalid input is never written to global settings.
                return;
            }

            // Do the applying here.
            SelectedSettingsPanel.ApplyToGlobalSettings();

            // Then publish the change.
            eventAggregator.Publish(new GlobalSettingsChangedEvent());

            // Make the apply button invisible.
            ShowApplyButton = false;
        }

        /// <summary>
        /// Wrapping apply and close in an OK function for simplicity's sake.
        /// </summary>
        public void OK()
        {
            // ApplySettings returns silently when there is nothing to apply or the input is
            // invalid, so OK always closes and such edits are not applied. Only the selected panel
            // is applied; edits in other panels are not.
            ApplySettings();
            Close();
        }

        /// <summary>
        /// Close the model requesting the close.
        /// </summary>
        public void Close()
        {
            // Goes through Stylet's close request, so the screen's close guard can still veto the
            // close.
            RequestClose();
        }

        /// <summary>
        /// Property that determines if the alert border should flash or not.
        /// In practice this simply starts the animation if true, and since
        /// the animation is fill once, it'll just run once.
        /// </summary>
        private bool _flashAlertBorder;
        /// <summary>
        /// The setter notifies even when the value is unchanged, and nothing here resets it to
        /// false. Repeated triggers therefore still raise PropertyChanged with the same true value.
        /// </summary>
        public bool FlashAlertBorder
        {
            get { return _flashAlertBorder; }
            set
            {
                _flashAlertBorder = value;
                NotifyOfPropertyChange(() => FlashAlertBorder);
            }
        }

        /// <summary>
        /// Simple method to trigger the alert border to flash.
        /// </summary>
        public void TriggerFlashAlertBorder()
        {
            FlashAlertBorder = true;
        }
    }
}
