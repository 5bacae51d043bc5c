/*
 * Binding converter that derives a font style name from a font weight string by looking for the
 * words Italic or Oblique; it converts one way only.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Helpers.Classes
{
    public class FontWeightToFontStyleConverter : IValueConverter
    {

        public bool TriggerValue { get; set; }

        public bool IsHidden { get; set; }

        public static string GetFontStyleFromFontWeight(string fontWeight)
        {
            if (string.IsNullOrEmpty(fontWeight))
            {
                return "Normal";
            }
            else
            {
                // Italic is checked first and the match is case-sensitive, so "Bold Oblique
                // Italic" gives Italic and "bold italic" gives Normal.
                if (fontWeight.Contains("Italic"))
                {
                    return "Italic";
                }
                else
                {
                    if (fontWeight.Contains("Oblique"))
                    {
                        return "Oblique";
                    }
                    else
                    {
                        return "Normal";
                    }
                }
            }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {


            if (value is string fontWeight && !string.IsNullOrEmpty(fontWeight))
            {
                return GetFontStyleFromFontWeight(fontWeight);
            }

            // Null, non-string or empty input yields UnsetValue, so the binding uses its fallback
            // instead of a style.
            return DependencyProperty.UnsetValue;

        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

    }
}
