/*
 * Message object carrying a theme style with background and foreground colours given as hex
 * strings.
 */
namespace NorroRa.Events
{
    public class ThemeChangedEvent
    {
        public ThemeInfo.ThemeStyle themeStyle;
        /// <summary>
        /// Stored as plain strings; the constructor does not check their format.
        /// </summary>
        public string newBackgroundHex;
        public string newForegroundHex;

        public ThemeChangedEvent(ThemeInfo.ThemeStyle themeStyle, string newBackgroundHex, string newForegroundHex)
        {
            this.themeStyle = themeStyle;
            this.newBackgroundHex = newBackgroundHex;
            this.newForegroundHex = newForegroundHex;
        }
    }
}
