/*
 * Multi-binding AND: returns false as soon as any value is the boolean false; non-boolean values
 * such as null are ignored, so an empty array or one with no booleans gives true. Converting back
 * is not supported.
 */
using System;
using System.Windows.Data;

namespace Helpers.Classes
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                if ((value is bool) && (bool)value == false)
                    return false;
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
                        
        }
    }
}
