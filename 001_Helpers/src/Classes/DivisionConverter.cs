/*
 * Binding converter that divides a numeric source value by Divisor on the way to the target and
 * multiplies by it on the way back, turning null or unparsable input into 0 rather than throwing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

using Helpers.Classes;

namespace Helpers.Classes
{
    public class DivisionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0d;

            double originalValue;

            if (value is double d)
            {
                originalValue = d;
            }
            else if (value is int i)
            {
                originalValue = i;
            }
            else if (double.TryParse(value.ToString(), out double dParsed))
            {
                originalValue = dParsed;
            }
            else
            {
                return 0d;
            }

            // Prevent division by zero
            if (Divisor == 0)
                return 0d;

            return originalValue / Divisor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0d;

            double originalValue;

            if (value is double d)
            {
                originalValue = d;
            }
            else if (value is int i)
            {
                originalValue = i;
            }
            else if (double.TryParse(value.ToString(), out double dParsed))
            {
                originalValue = dParsed;
            }
            else
            {
                return 0d;
            }

            return originalValue * Divisor;
        }

        /// <summary>
        /// Defaults to 1, so an unset converter passes values through unchanged.
        /// </summary>
        public double Divisor { get; set; } = 1d;
    }
}
