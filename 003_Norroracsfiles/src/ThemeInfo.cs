namespace NorroRa
{
    /// <summary>
    /// The colour theme of the application: a dark or light style with a background and a foreground colour
    /// (hex strings without '#', e.g. "121418"). Stored in GlobalSettings as JSON: the constructor's parameter
    /// names match the property names so Newtonsoft.Json can build it.
    /// </summary>
    public class ThemeInfo
    {
        public enum ThemeStyle
        {
            Dark,
            Light
        }

        public ThemeStyle Style { get; set; }
        public string BackgroundColorHex { get; set; }
        public string ForegroundColorHex { get; set; }

        public ThemeInfo(ThemeStyle style, string backgroundColorHex, string foregroundColorHex)
        {
            Style = style;
            BackgroundColorHex = backgroundColorHex;
            ForegroundColorHex = foregroundColorHex;
        }
    }
}
