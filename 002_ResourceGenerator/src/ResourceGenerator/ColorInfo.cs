/*
 * Holds one colour as RGB bytes plus a hex string, with an optional name and an elevation level.
 * Every constructor and SetColor write the channels and HexValue together, so the two stay
 * consistent; ColorTools does the conversions.
 */
using System;

namespace ResourceGenerator
{
    public class ColorInfo
    {
        public string Name { get; set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        /// <summary>
        /// Stays -1 until an elevation is assigned; the theme generator sets it to the surface
        /// level index.
        /// </summary>
        public int Elevation { get; set; } = -1;
        public string HexValue { get; private set; }

        public ColorInfo(byte r, byte g, byte b, string name = null)
        {
            R = r;
            G = g;
            B = b;
            HexValue = ColorTools.RGBToHex(r, g, b);
            Name = name;
        }

        /// <summary>
        /// The leading '#' is optional, and an empty string throws on indexing. HexValue keeps the
        /// input's length, so 'abc' is stored as '#ABC' while R, G and B become 170, 187 and 204.
        /// </summary>
        public ColorInfo(string hexValue, string name = null)
        {
            if (hexValue[0] != '#')
            {
                hexValue = "#" + hexValue;
            }
            HexValue = hexValue.ToUpper();
            byte[] rgb = ColorTools.HexToRGB(hexValue);
            R = rgb[0];
            G = rgb[1];
            B = rgb[2];
            Name = name;
        }

        /// <summary>
        /// byte.Parse throws for text outside 0 to 255 or text that is not a number.
        /// </summary>
        public ColorInfo(string r, string g, string b, string name = null)
        {
            R = byte.Parse(r);
            G = byte.Parse(g);
            B = byte.Parse(b);
            HexValue = ColorTools.RGBToHex(R, G, B);
            Name = name;
        }

        public void SetColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            HexValue = ColorTools.RGBToHex(R, G, B);
        }

        public override string ToString()
        {
            return String.Format("Color: {0} (RBG: ({1}, {2}, {3}) :: Hex: {4})", Name, R, G, B, HexValue);
        }
    }
}
