/*
 * Multi-value binding converter that works one way only; missing or empty inputs and unsupported
 * collection types all give false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
    
using log4net;

namespace Helpers.Classes
{
    public partial class LastItemToBooleanConverter : IMultiValueConverter
    {
        /// <summary>
        /// True when values[0] is the last item of values[1], an ItemsControl or a list.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return false;
            }

            // Any other second value, such as a plain IEnumerable, gives null and therefore false.
            var items = values[1] is ItemsControl itemsControl ? itemsControl.Items : values[1] as System.Collections.IList;
            if (items == null || items.Count == 0)
            {
                return false;
            }

            // Comparison uses Equals, so with duplicates such as [a, b, a] every a reports true,
            // not only the final one.
            return Equals(items[items.Count - 1], values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
