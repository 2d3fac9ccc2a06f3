using System;
using System.Linq;
using System.Text.RegularExpressions;
using Stylet;
using StyletIoC;
using System.Windows.Media;

using NorroRa.Models;
using NorroRa.Events;

namespace NorroRa.Pages
{
    /// <summary>
    /// ViewModel class for the theme settings panel.
    /// </summary>
    public class ThemeSettingsPanelViewModel : Screen, ISettingsPanel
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
        /// The global setting manager to be used for this window.
        /// </summary>
        private GlobalSettingsManager globalSettingsManager;

        /// <summary>
        /// The name of the settings panel.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Event raised any time any secondary setting that needs to be compared for validation
        /// between settings panels and the AreSettingsValid boolean has changed.
        /// </summary>
        public event Action SettingChanged;

        /// <summary>
        /// Whether or not the settings in this panel matches global settings.
        /// </summary>
        public bool MatchesGlobalSettings { get; set; }

        /// <summary>
        /// Whether or not the settings in this panel are valid.
        /// </summary>
        public bool AreSettingsValid { get; set; }

        /// <summary>
        /// True if the background brush is valid, false if otherwise.
        /// </summary>
        private Boolean IsBackgroundBrushValid;

        /// <summary>
        /// True if the foreground brush is valid, false if otherwise.
        /// </summary>
        private Boolean IsForegroundBrushValid;

        /// <summary>
        /// A collection of all the preset themes plus 1 custom theme.
        /// </summary>
        public BindableCollection<ThemePresetOption> ThemePresets { get; }

        /// <summary>
        /// The selected preset to display in the theme selection combo box.
        /// </summary>
        private ThemePresetOption _selectedThemePreset;
        /// <summary>
        /// Unlike the other setters, this re-runs the preset handler on every assignment, even for
        /// the same preset, so reselecting a preset resets the inputs to it. The value must be
        /// non-null because the handler reads its Name.
        /// </summary>
        public ThemePresetOption SelectedThemePreset
        {
            get { return _selectedThemePreset; }
            set
            {
                _selectedThemePreset = value;
                NotifyOfPropertyChange(() => SelectedThemePreset);
                OnSelectedThemePresetChanged();
            }
        }

        /// <summary>
        /// Collection of all the theme styles that can be selected.
        /// </summary>
        public BindableCollection<ThemeStyleSelectionOption> ThemeOptions { get; }

        /// <summary>
        /// The currently selected theme option.
        /// </summary>
        private ThemeStyleSelectionOption _selectedThemeOption;
        /// <summary>
        /// OnSettingChanged runs on every assignment and reads Style from the new value, so the
        /// value must be non-null. A global style missing from ThemeOptions would make
        /// FirstOrDefault return null here.
        /// </summary>
        public ThemeStyleSelectionOption SelectedThemeOption
        {
            get { return _selectedThemeOption; }
            set
            {
                SetAndNotify(ref _selectedThemeOption, value);
                OnSettingChanged();
            }
        }

        /// <summary>
        /// A regex that is used for input validation.
        /// </summary>
        private Regex hexColorInputValidation = new Regex(@"^$|^#?([0-9A-Fa-f]+$)");

        /// <summary>
        /// Property for background color hex input that if it changes,
        /// it will update the background preview brush.
        /// </summary>
        private string _backgroundColorHexInput;
        public string BackgroundColorHexInput
        {
            get 
            { 
                return _backgroundColorHexInput; 
            }
            set
            {
                // Edits that are neither empty nor an optional '#' followed by hex digits are
                // dropped, and the old text stays. Length isn't checked, so partial entries like
                // "#1F" are kept, while a lone "#" is rejected.
                if (hexColorInputValidation.IsMatch(value))
                {
                    if (SetAndNotify(ref _backgroundColorHexInput, value))
                    {
                        // The brush handler must run first, because it sets
                        // IsBackgroundBrushValid, which OnSettingChanged reads.
                        OnBackgroundHexInputChanged();
                        OnSettingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The brush used to preview the background color.
        /// </summary>
        private Brush _backgroundPreviewBrush;
        public Brush BackgroundPreviewBrush
        {
            get
            {
                return _backgroundPreviewBrush;
            }
            set
            {
                SetAndNotify(ref _backgroundPreviewBrush, value);
            }
        }

        /// <summary>
        /// The brush used to preview the foreground color.
        /// </summary>
        private Brush _foregroundPreviewBrush;
        public Brush ForegroundPreviewBrush
        {
            get
            {
                return _foregroundPreviewBrush;
            }
            set
            {
                SetAndNotify(ref _foregroundPreviewBrush, value);
            }
        }

        /// <summary>
        /// Property for foreground color hex input that if it changes,
        /// it will update the foreground preview brush.
        /// </summary>
        private string _foregroundColorHexInput;
        public string ForegroundColorHexInput
        {
            get
            {
                return _foregroundColorHexInput;
            }
            set
            {
                if (hexColorInputValidation.IsMatch(value))
                {
                    if (SetAndNotify(ref _foregroundColorHexInput, value))
                    {
                        // Same order as the background input: the validity flag is set first, then
                        // the shared recalculation runs.
                        OnForegroundHexInputChanged();
                        OnSettingChanged();
                    }
                }
            }
        }

        public ThemeSettingsPanelViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.globalSettingsManager = globalSettingsManager;
            Name = "Theme";

            // Both presets start from a fresh GlobalSettings default. Custom's stored values are
            // never read, because selecting Custom loads the current global theme instead.
            ThemeInfo defaultTheme = new GlobalSettings().Theme;
            ThemePresets = new BindableCollection<ThemePresetOption>()
            {
                new ThemePresetOption("Default", defaultTheme.Style, defaultTheme.BackgroundColorHex, defaultTheme.ForegroundColorHex),
                new ThemePresetOption("Custom", defaultTheme.Style, defaultTheme.BackgroundColorHex, defaultTheme.ForegroundColorHex),
            };
            ThemeOptions = new BindableCollection<ThemeStyleSelectionOption>()
            {
                new ThemeStyleSelectionOption("Dark", ThemeInfo.ThemeStyle.Dark),
                new ThemeStyleSelectionOption("Light", ThemeInfo.ThemeStyle.Light),
            };

            // Runs last because it needs both collections. Field initializers, including the
            // regexes declared further down, run before this body, so validation already works
            // during the chain of setters this starts.
            InitializeFromGlobalSettings();
        }

        /// <summary>
        /// Initialize the settings view with the values from the global settings.
        /// </summary>
        public void InitializeFromGlobalSettings()
        {
            // Check if the preset settings from global settings matches an internal preset
            // if it does, select that preset, if not, select custom.
            ThemePresetOption match = ThemePresets.FirstOrDefault(t =>
                t.style == globalSettingsManager.Settings.Theme.Style &&
                t.backgroundColorHex == globalSettingsManager.Settings.Theme.BackgroundColorHex &&
                t.foregroundColorHex == globalSettingsManager.Settings.Theme.ForegroundColorHex);

            // Matching compares hex strings exactly, so "#FFF" and "#ffffff" differ and select
            // Custom. Default is listed first, so when global settings equal the defaults, Default
            // wins over the identical Custom entry.
            if (match != null)
            {
                SelectedThemePreset = match;
            }
            else
            {
                SelectedThemePreset = ThemePresets.FirstOrDefault(t => t.Name == "Custom");
            }
        }

        /// <summary>
        /// Quick method to swap the foreground and background colors.
        /// </summary>
        public void SwapForegroundAndBackground()
        {
            // Each assignment goes through the validating setter, so SettingChanged fires for each
            // one that changes a value. Between the two assignments, both inputs briefly hold the
            // same text. If both inputs are already equal, nothing fires.
            string temp = ForegroundColorHexInput;
            ForegroundColorHexInput = BackgroundColorHexInput;
            BackgroundColorHexInput = temp;
        }

        /// <summary>
        /// This function updates the preview brush when the hex input changes.
        /// </summary>
        private void OnBackgroundHexInputChanged()
        {
            // Stricter than the input filter: only 3 or 6 hex digits, with an optional '#',
            // produce a colour. Anything else, including empty or partial text, shows black and
            // marks the input invalid.
            if (hexColorRegex.IsMatch(BackgroundColorHexInput))
            {
                byte[] rgb = HexToRGB(BackgroundColorHexInput);
                BackgroundPreviewBrush = new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
                IsBackgroundBrushValid = true;
            }
            else
            {
                BackgroundPreviewBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                IsBackgroundBrushValid = false;
            }
        }

        /// <summary>
        /// This function updates the preview brush when the hex input changes.
        /// </summary>
        private void OnForegroundHexInputChanged()
        {
            if (hexColorRegex.IsMatch(ForegroundColorHexInput))
            {
                byte[] rgb = HexToRGB(ForegroundColorHexInput);
                ForegroundPreviewBrush = new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
                IsForegroundBrushValid = true;
            }
            else
            {
                ForegroundPreviewBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                IsForegroundBrushValid = false;
            }
        }

        /// <summary>
        /// When a preset is selected, this will update the theme style and colors to match it,
        /// if that preset is set to custom it will default to whatever the current global setting
        /// is and just allow the user to go from there.
        /// </summary>
        private void OnSelectedThemePresetChanged()
        {
            if (SelectedThemePreset.Name == "Custom")
            {
                SelectedThemeOption = ThemeOptions.FirstOrDefault(t => t.Style == globalSettingsManager.Settings.Theme.Style);
                BackgroundColorHexInput = globalSettingsManager.Settings.Theme.BackgroundColorHex;
                ForegroundColorHexInput = globalSettingsManager.Settings.Theme.ForegroundColorHex;
            }
            else
            {
                var preset = SelectedThemePreset;

                SelectedThemeOption = ThemeOptions.FirstOrDefault(t => t.Style == preset.style);
                BackgroundColorHexInput = preset.backgroundColorHex;
                ForegroundColorHexInput = preset.foregroundColorHex;
            }
        }

        /// <summary>
        /// Update the validity and global settings match state whenever a setting changes.
        /// </summary>
        private void OnSettingChanged()
        {
            // Validity depends only on the two colour inputs; the selected style is not checked.
            if (IsBackgroundBrushValid && IsForegroundBrushValid)
            {
                AreSettingsValid = true;
            }
            else
            {
                AreSettingsValid = false;
            }

            // Uses exact string comparison, so "#FFFFFF" against a stored "#ffffff" counts as a
            // change and offers Apply. SelectedThemeOption must be non-null here.
            if (BackgroundColorHexInput == globalSettingsManager.Settings.Theme.BackgroundColorHex &&
                ForegroundColorHexInput == globalSettingsManager.Settings.Theme.ForegroundColorHex &&
                SelectedThemeOption.Style == globalSettingsManager.Settings.Theme.Style)
            {
                MatchesGlobalSettings = true;
            }
            else
            {
                MatchesGlobalSettings = false;
            }

            // Raised last so listeners read the flags just computed.
            SettingChanged?.Invoke();
        }

        /// <summary>
        /// Apply the new settings from this panel to the global settings.
        /// </summary>
        public void ApplyToGlobalSettings()
        {
            // Writes the in-memory global settings. The theme event below is published before
            // GlobalSettingsViewModel publishes its GlobalSettingsChangedEvent.
            globalSettingsManager.Settings.Theme.Style = SelectedThemeOption.Style;

            globalSettingsManager.Settings.Theme.BackgroundColorHex = BackgroundColorHexInput;
            globalSettingsManager.Settings.Theme.ForegroundColorHex = ForegroundColorHexInput;

            eventAggregator.Publish(new ThemeChangedEvent(globalSettingsManager.Settings.Theme.Style, globalSettingsManager.Settings.Theme.BackgroundColorHex, globalSettingsManager.Settings.Theme.ForegroundColorHex));
        }

        /// <summary>
        /// A simple class to hold theme styles with an associated access name.
        /// </summary>
        public class ThemeStyleSelectionOption
        {
            public string Name { get; }
            public ThemeInfo.ThemeStyle Style { get; }

            public ThemeStyleSelectionOption(string name, ThemeInfo.ThemeStyle style)
            {
                Name = name;
                Style = style;
            }
        }

        /// <summary>
        /// A simple class to hold theme style presets with an access name.
        /// </summary>
        public class ThemePresetOption
        {
            public string Name { get; }

            /// <summary>
            /// Public fields with lowercase names, read directly by the preset matching and
            /// selection code.
            /// </summary>
            public ThemeInfo.ThemeStyle style;
            public string backgroundColorHex;
            public string foregroundColorHex;

            public ThemePresetOption(string name, ThemeInfo.ThemeStyle style, string backgroundColorHex, string foregroundColorHex)
            {
                Name = name;
                this.style = style;
                this.backgroundColorHex = backgroundColorHex;
                this.foregroundColorHex = foregroundColorHex;
            }
        }

        /// <summary>
        /// A regex that is used to check if the string is a valid hex color.
        /// </summary>
        private Regex hexColorRegex = new Regex(@"^#?([0-9a-f]{3}|[0-9a-f]{6})$",RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Static function to get the RGB values from a hex value.
        /// </summary>
        public static byte[] HexToRGB(string hexValue)
        {
            // Expects input already accepted by hexColorRegex. An empty string throws at the first
            // index. One, two, four or five digits throw in Substring, non-hex characters throw in
            // Convert.ToByte, and digits past the sixth are ignored.
            byte[] rgbValues = new byte[3];

            // Remove the # character.
            if (hexValue[0] == '#')
            {
                hexValue = hexValue.Substring(1);
            }

            // If it's a three character color representation, do those conversions.
            if (hexValue.Length == 3)
            {
                // Shorthand doubles each digit: "1a2" becomes "11aa22", giving bytes 17, 170, 34.
                hexValue = string.Format("{0}{1}{2}{3}{4}{5}", hexValue[0], hexValue[0], hexValue[1], hexValue[1], hexValue[2], hexValue[2]);
            }

            // Convert the string values to byte values.
            rgbValues[0] = Convert.ToByte(hexValue.Substring(0, 2), 16);
            rgbValues[1] = Convert.ToByte(hexValue.Substring(2, 2), 16);
            rgbValues[2] = Convert.ToByte(hexValue.Substring(4, 2), 16);

            // Return the values.
            return rgbValues;
        }
    }
}
