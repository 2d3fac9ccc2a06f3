/*
 * Builds a dark theme palette from one background and one foreground hex colour by blending the
 * foreground over the background at fixed weights. It then turns that palette into a WPF
 * ResourceDictionary of solid brushes. GenerateDarkTheme produces the named ColorInfo list, and
 * GenerateDarkThemeBrushResourceDictionary calls it and keys each brush by the colour's name.
 * Surface colours are made for each elevation level, and further shades are blended from each
 * surface rather than from the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ResourceGenerator
{
    public static class ResourceDictionaryGenerator
    {
        /// <summary>
        /// Holds the foreground weight for each elevation; the array index becomes the E suffix and
        /// the Elevation value, so seven levels give E0 to E6.
        /// </summary>
        static readonly float[] opacityLevels = new float[] { 0.0f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f };

        public static List<ColorInfo> GenerateDarkTheme(string backgroundHex, string foregroundHex)
        {
            List<ColorInfo> colors = new List<ColorInfo>();

            ColorInfo backgroundColor = new ColorInfo(backgroundHex, "Brush_Background");
            // The foreground serves only as a blend source and is never added to the list.
            ColorInfo foregroundColor = new ColorInfo(foregroundHex);

            colors.Add(backgroundColor);
            colors.Add(ColorTools.AlphaBlend(backgroundColor, foregroundColor, 0.75f, "Brush_BackgroundHeader"));
            colors.Add(ColorTools.AlphaBlend(backgroundColor, foregroundColor, 0.3f, "Brush_BackgroundHeaderDisabled"));
            colors.Add(ColorTools.AlphaBlend(backgroundColor, foregroundColor, 0.45f, "Brush_BackgroundBody"));
            colors.Add(ColorTools.AlphaBlend(backgroundColor, foregroundColor, 0.25f, "Brush_BackgroundBodyDisabled"));

            // Each level adds ten colours, so together with the background and four fixed blends
            // the list holds 75 entries, all with distinct names.
            for (int i = 0; i < opacityLevels.Length; i++)
            {
                // At level 0 the weight is 0, so this surface equals the background.
                ColorInfo surfaceColor = ColorTools.AlphaBlend(backgroundColor, foregroundColor, opacityLevels[i], $"Brush_SurfaceE{i}");
                surfaceColor.Elevation = i;
                colors.Add(surfaceColor);

                // Uses 0.02 less foreground, clamped at zero, so at E0 it also equals the
                // background.
                ColorInfo surfaceDisabledColor = ColorTools.AlphaBlend(backgroundColor, foregroundColor, Math.Max(0.0f, (opacityLevels[i] - 0.02f)), $"Brush_SurfaceDisabledE{i}");
                surfaceDisabledColor.Elevation = i;
                colors.Add(surfaceDisabledColor);

                // Blended from the surface, not the background. With bg 32, fg 255 and weight 0.1
                // the surface channel is 54, and its header is 0.25*54 + 0.75*255 = 204.75, which
                // rounds to 205.
                ColorInfo surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.75f, $"Brush_SurfaceHeaderE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.3f, $"Brush_SurfaceHeaderDisabledE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);

                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.35f, $"Brush_SurfaceBodyE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.25f, $"Brush_SurfaceBodyDisabledE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);


                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.10f, $"Brush_SurfaceBorderE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.05f, $"Brush_SurfaceBorderDisabledE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.45f, $"Brush_SurfaceBorderSelectedE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
                surfaceHeaderColor = ColorTools.AlphaBlend(surfaceColor, foregroundColor, 0.75f, $"Brush_SurfaceBorderPressedE{i}");
                surfaceHeaderColor.Elevation = i;
                colors.Add(surfaceHeaderColor);
            }

            // Runs after all blending, so surface-derived shades use the unadjusted surfaces. Any
            // pure grey below white gets its blue raised by one, so #1E1E1E becomes #1E1E1F, and
            // SetColor keeps HexValue in step.
            foreach (var color in colors)
            {
                if (color.R == color.G && color.R == color.B && color.B < 255)
                {
                    color.SetColor(color.R, color.G, (byte)(color.B + 1));
                }
            }

            return colors;
        }

        public static ResourceDictionary GenerateDarkThemeBrushResourceDictionary(string backgroundHex, string foregroundHex)
        {
            List<ColorInfo> colors = GenerateDarkTheme(backgroundHex, foregroundHex);

            ResourceDictionary resourceDictionary = new ResourceDictionary();

            foreach (var color in colors)
            {
                if(color != null)
                {
                    // Color.FromRgb sets alpha to 255, so every brush is fully opaque.
                    resourceDictionary.Add(color.Name, new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B)));
                }
            }

            return resourceDictionary;
        }
    }
}
