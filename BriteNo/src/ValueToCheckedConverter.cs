using System;
using System.Globalization;
using System.Windows.Data;

namespace BriteNo
{
    /// <summary>
    /// A boolean control point's Value for a check box: 0 is unchecked, anything else checked;
    /// checked gives 1.
    /// </summary>
    public class ValueToCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1.0 : 0.0;
        }
    }
}
