/*
 * Converts between RGB bytes and hex colour strings, and mixes two colours linearly; ColorInfo
 * depends on both conversions to keep its fields consistent.
 */
using System;


namespace ResourceGenerator
{
    public static class ColorTools
    {
        public static string RGBToHex(byte r, byte g, byte b)
        {
            return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        /// <summary>
        /// Drops an optional '#' and expands three-digit shorthand by doubling each digit, then
        /// reads three two-digit hex pairs. Fewer than six digits, or non-hex characters, make it
        /// throw.
        /// </summary>
        public static byte[] HexToRGB(string hexValue)
        {
            byte[] rgb = new byte[3];
            if(hexValue[0] == '#')
            {
                hexValue = hexValue.Substring(1);
            }
            if(hexValue.Length == 3)
            {
                hexValue = String.Format("{0}{1}{2}{3}{4}{5}", hexValue[0], hexValue[0], hexValue[1], hexValue[1], hexValue[2], hexValue[2]);
            }

            rgb[0] = Convert.ToByte(hexValue.Substring(0, 2), 16);
            rgb[1] = Convert.ToByte(hexValue.Substring(2, 2), 16);
            rgb[2] = Convert.ToByte(hexValue.Substring(4, 2), 16);

            return rgb;
        }

        /// <summary>
        /// Each channel is (1 - alpha) * bg + alpha * fg, rounded half-to-even. For example, bg 32,
        /// fg 255 and alpha 0.75 give 8 + 191.25, which rounds to 199.
        /// </summary>
        public static ColorInfo AlphaBlend(ColorInfo bg, ColorInfo fg, float alpha, string newColorName = null)
        {
            byte r = (byte)Math.Round((1.0f - alpha) * bg.R + alpha * fg.R);
            byte g = (byte)Math.Round((1.0f - alpha) * bg.G + alpha * fg.G);
            byte b = (byte)Math.Round((1.0f - alpha) * bg.B + alpha * fg.B);

            return new ColorInfo(r, g, b, newColorName);
        }
    }
}
