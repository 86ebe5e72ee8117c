using Xamarin.Forms;
using CalleRo.PCL.Langs;

namespace CalleRo
{
	/// <summary>
	/// Button whose text comes from the language resources by the key in ResourceLanguage.
	/// </summary>
	public class CalleRoButton : Button
	{
		public static readonly BindableProperty ResourceLanguageProperty =
			BindableProperty.Create("ResourceLanguage", typeof(string), typeof(CalleRoButton), null,
									propertyChanged: (bindable, oldValue, newValue) => ((CalleRoButton)bindable).Text = LangHelperPCL.GetText((string)newValue));

		public string ResourceLanguage
		{
			get { return (string)GetValue(ResourceLanguageProperty); }
			set { SetValue(ResourceLanguageProperty, value); }
		}
	}
}
