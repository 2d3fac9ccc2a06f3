
/*
 * Keeps a left, top, width and height in one shared instance. The Main getter creates it on first
 * read and returns the same object on every later read. Defaults are -1, -1, 1280 and 720.
 */
namespace NorroRa.Models {
    public class ApplicationSettings {
        private static ApplicationSettings _main;
        public static ApplicationSettings Main {
            get {
                if (_main == null) {
                    _main = new ApplicationSettings();
                }
                return _main;
            }
        }

        public int Left { get; set; } = -1;
        public int Top { get; set; } = -1;
        public int Width { get; set; } = 1280;
        public int Height { get; set; } = 720;
    }
}
