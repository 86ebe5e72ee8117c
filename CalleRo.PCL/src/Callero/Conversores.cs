using System;
using System.Globalization;
using Xamarin.Forms;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Langs;

namespace CalleRo
{
	/// <summary>
	/// A number shown as a percentage.
	/// </summary>
	public class IPercentualValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null ? "" : string.Format(culture, "{0:0.##}%", value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// A menu entry's resource key shown as its text in the current language.
	/// </summary>
	public class DescricaoMenuValueConveter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null ? "" : LangHelperPCL.GetText(value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// A stored picture (bytes) shown as an image.
	/// </summary>
	public class ImageGridValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value as byte[])?.ByteArrayToImageSource();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// The image view is visible only when there is a stored picture.
	/// </summary>
	public class ImageGridValueConverterVisible : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is byte[] bytes && bytes.Length > 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// A mapping's sync status shown as its icon, as LinhaGrid.IconeStatus does.
	/// </summary>
	public class statusEnvioMapeamentoValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return new LinhaGrid { StatusRegistro = System.Convert.ToInt32(value) }.IconeStatus;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
