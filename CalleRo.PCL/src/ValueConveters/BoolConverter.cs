using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalleRo.PCL.ValueConveters
{
    /// <summary>
    /// Inverts a bool: shows a view while another is hidden.
    /// </summary>
    public class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }
    }
}
