/*
 * Test helper whose constructor starts a DispatcherTimer that publishes a ThemeChangedEvent with
 * random background and foreground colours on every tick. The style string picks the handler once:
 * "dark" gives near-black backgrounds with near-white text, "light" the reverse, and any other
 * value, null included, fully random colours. Colours pass through ColorInfo to get the hex
 * strings the event carries.
 */
using ResourceGenerator;
using Stylet;
using System;
using System.Windows.Threading;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Diagnostics
{
    public class ThemeTester
    {
        Stylet.IEventAggregator eventAggregator;

        public ThemeTester(IEventAggregator eventAggregator, int milliseconds, string style)
        {
            this.eventAggregator = eventAggregator;
            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, milliseconds);
            switch (style)
            {
                case "dark":
                    timer.Tick += GenerateDarkTheme;
                    break;
                case "light":
                    timer.Tick += GenerateLightTheme;
                    break;
                default:
                    timer.Tick += GenerateRandomTheme;
                    break;

            }


            timer.Start();
        }


        private void GenerateDarkTheme(object sender, EventArgs e)
        {

            Random rnd = GlobalRandom.Random;
            // Random.Next excludes its upper bound, so these channels fall in 0 to 49 and the
            // foreground ones in 190 to 254, keeping the two far apart.
            var bgColorInfo = new ColorInfo((byte)rnd.Next(0, 50), (byte)rnd.Next(0, 50), (byte)rnd.Next(0, 50));
            var foreColorInfo = new ColorInfo((byte)rnd.Next(190, 255), (byte)rnd.Next(190, 255), (byte)rnd.Next(190, 255));

            eventAggregator.Publish(new ThemeChangedEvent(ThemeInfo.ThemeStyle.Dark, bgColorInfo.HexValue, foreColorInfo.HexValue));

        }

        private void GenerateLightTheme(object sender, EventArgs e)
        {

            // Unlike the dark handler, this one creates a new Random on each tick instead of using
            // GlobalRandom.
            Random rnd = new Random();
            var bg = new ColorInfo((byte)rnd.Next(190, 255), (byte)rnd.Next(190, 255), (byte)rnd.Next(190, 255));
            var fore = new ColorInfo((byte)rnd.Next(0, 50), (byte)rnd.Next(0, 50), (byte)rnd.Next(0, 50));

            eventAggregator.Publish(new ThemeChangedEvent(ThemeInfo.ThemeStyle.Light, bg.HexValue, fore.HexValue));

        }

        private void GenerateRandomTheme(object sender, EventArgs e)
        {

            Random rnd = new Random();
            var bgColorInfo = new ColorInfo((byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255));
            var foreColorInfo = new ColorInfo((byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255));

            // Random colours are still published with the Dark style tag.
            eventAggregator.Publish(new ThemeChangedEvent(ThemeInfo.ThemeStyle.Dark, bgColorInfo.HexValue, foreColorInfo.HexValue));

        }
    }
}
