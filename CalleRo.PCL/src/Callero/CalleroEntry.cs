using Xamarin.Forms;
using CalleRo.PCL.Langs;

namespace CalleRo
{
	/// <summary>
	/// Entry whose placeholder comes from the language resources by the key in ResourceLanguage;
	/// Editado marks an entry the user has changed.
	/// </summary>
	public class CalleroEntry : Entry
	{
		public static readonly BindableProperty ResourceLanguageProperty =
			BindableProperty.Create("ResourceLanguage", typeof(string), typeof(CalleroEntry), null,
									propertyChanged: (bindable, oldValue, newValue) => ((CalleroEntry)bindable).Placeholder = LangHelperPCL.GetText((string)newValue));

		public string ResourceLanguage
		{
			get { return (string)GetValue(ResourceLanguageProperty); }
			set { SetValue(ResourceLanguageProperty, value); }
		}

		public bool Editado { get; set; }
	}
}
