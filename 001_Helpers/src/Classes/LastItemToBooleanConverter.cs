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
        /// One-way converter. Converting back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
