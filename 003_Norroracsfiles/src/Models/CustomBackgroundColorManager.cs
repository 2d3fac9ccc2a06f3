/*
 * Exposes background and border colors and opacities as change-notifying properties for binding,
 * and refreshes the two colors from the global theme settings. The constructor subscribes to the
 * event aggregator and computes the colors once, and each ThemeChangedEvent afterwards recomputes
 * them. Only the dark theme style changes anything: the theme's background and foreground hex
 * strings go to the resource dictionary generator, and two brush colors are read back out. The
 * opacities are never written by this class, so they stay at 1.0 unless set from outside.
 */
using Stylet;
using System;
using System.Windows.Media;
using NorroRa.Events;

namespace NorroRa.Models {
    public class CustomBackgroundColorManager : PropertyChangedBase, IHandle<ThemeChangedEvent> {
        private IEventAggregator eventAggregator;
        private GlobalSettingsManager globalSettingsManager;

        /// <summary>
        /// Stays gray until UpdateColors sees a dark theme.
        /// </summary>
        private Color _backgroundColor = Colors.Gray;
        public Color BackgroundColor {
            get { return _backgroundColor; }
            set {
                SetAndNotify(ref _backgroundColor, value);
            }
        }

        private float _backgroundOpacity = 1.0f;
        public float BackgroundOpacity {
            get { return _backgroundOpacity; }
            set {
                SetAndNotify(ref _backgroundOpacity, value);
            }
        }

        private Color _borderColor = Colors.White;
        public Color BorderColor {
            get { return _borderColor; }
            set {
                SetAndNotify(ref _borderColor, value);
            }
        }

        private float _borderOpacity = 1.0f;
        public float BorderOpacity {
            get { return _borderOpacity; }
            set {
                SetAndNotify(ref _borderOpacity, value);
            }
        }

        public CustomBackgroundColorManager(IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager) {
            this.eventAggregator = eventAggregator;
            // Subscribing before the first UpdateColors means theme changes published after
            // construction are also picked up.
            this.eventAggregator.Subscribe(this);
            this.globalSettingsManager = globalSettingsManager;
            UpdateColors();
        }

        /// <summary>
        /// There is no branch for other styles, so after a switch away from Dark the colors
        /// computed for the last dark theme stay in place.
        /// </summary>
        private void UpdateColors() {
            if (globalSettingsManager.Settings.Theme.Style == ThemeInfo.ThemeStyle.Dark) {
                var theme = ResourceGenerator.ResourceDictionaryGenerator.GenerateDarkThemeBrushResourceDictionary(globalSettingsManager.Settings.Theme.BackgroundColorHex, globalSettingsManager.Settings.Theme.ForegroundColorHex);
                // The casts need the generated dictionary to hold SolidColorBrush values under
                // both keys; a missing key or another brush type throws here.
                BackgroundColor = ((SolidColorBrush)theme["Brush_Background"]).Color;
                BorderColor = ((SolidColorBrush)theme["Brush_SurfaceE4"]).Color;
            }
        }

        public void Handle(ThemeChangedEvent message) {
            UpdateColors();
        }
    }
}
