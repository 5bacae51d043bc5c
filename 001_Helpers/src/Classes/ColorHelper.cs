using System.Windows.Media;

namespace Helpers.Classes
{
    public static class ColorHelper
    {
        /// <summary>
        /// Black ("#FF000000") for a light color and white ("#FFFFFFFF") for a dark one, so text in
        /// that color stays readable on the given color. The color is any text the WPF color
        /// converter accepts, such as "#FFce345b" or "Red".
        /// </summary>
        public static string GetContrastingARGBColor(string color)
        {
            var mediaColor = (Color)ColorConverter.ConvertFromString(color);
            // Perceived brightness (ITU-R BT.601 weights), from 0 to 255.
            var brightness = 0.299 * mediaColor.R + 0.587 * mediaColor.G + 0.114 * mediaColor.B;
            return brightness > 128 ? "#FF000000" : "#FFFFFFFF";
        }
    }
}
