using Xamarin.Forms;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Langs;

namespace CalleRo
{
	/// <summary>
	/// Label whose text comes from the language resources by the key in ResourceLanguage; Tag,
	/// EstuturaEmpresa and IndiceNavegacao carry what the pages attach to a label.
	/// </summary>
	public class CalleRoLabel : Label
	{
		public static readonly BindableProperty ResourceLanguageProperty =
			BindableProperty.Create("ResourceLanguage", typeof(string), typeof(CalleRoLabel), null,
									propertyChanged: (bindable, oldValue, newValue) => ((CalleRoLabel)bindable).MostrarTexto());

		private bool upperCase;

		public string ResourceLanguage
		{
			get { return (string)GetValue(ResourceLanguageProperty); }
			set { SetValue(ResourceLanguageProperty, value); }
		}

		public bool UpperCase
		{
			get { return upperCase; }
			set { upperCase = value; MostrarTexto(); }
		}

		public object Tag { get; set; }

		public Unidade EstuturaEmpresa { get; set; }

		public int IndiceNavegacao { get; set; }

		private void MostrarTexto()
		{
			if (ResourceLanguage == null)
				return;

			string texto = LangHelperPCL.GetText(ResourceLanguage);
			Text = UpperCase && texto != null ? texto.ToUpper() : texto;
		}
	}
}
