using System;
using System.Linq;
using System.Windows.Data;

namespace Helpers.Converters
{
	/// <summary>
	///	Idea from: http://www.programmersought.com/article/8463290357/
	///	
	/// Usage Example:
	/// <![CDATA[
	/// <TextBlock DockPanel.Dock="Top">
	///  <TextBlock.Text>
	///   <MultiBinding Converter="{StaticResource ObjectArrayConverter}">
	///    <Binding Mode="OneWay" Source="{StaticResource firstKey}" />
	///    <Binding Mode="OneWay" Source="{StaticResource secondKey}" />
	///   </MultiBinding>
	///  </TextBlock.Text>
	/// </TextBlock>
	/// ]]>
	/// </summary>
	/// <seealso cref="System.Windows.Data.IMultiValueConverter" />
	public class ObjectArrayConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A clone of the array is returned because WPF may reuse the values array after
			// Convert returns. The clone keeps the bound target's copy stable.
			return values.Clone();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only one-way use is supported. A TwoWay binding throws here.
			throw new NotSupportedException();
		}
	}
}
