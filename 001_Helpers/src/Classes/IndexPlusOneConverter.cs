using System;
using System.Windows.Data;

namespace Helpers.Classes
{
    /// <summary>
    /// Shows a zero-based index as a one-based number, e.g. 0 becomes "1".
    /// </summary>
    public class IndexPlusOneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;
                return (index + 1).ToString();
            }
            return "1"; // Default value if the binding value is not an integer
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter. The source is never updated.
            return Binding.DoNothing; // No need to implement this as it's not required for this scenario
        }
    }
}
