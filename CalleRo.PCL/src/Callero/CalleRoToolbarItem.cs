/*
 * Sets a toolbar item's text when it is attached to a parent. The text is looked up with
 * `ResourceLanguage` as the key, in the resource set chosen by the current `LanguageHelper.Lang`
 * code.
 */
using Xamarin.Forms;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Langs;
using System;

namespace CalleRo
{
	public class CalleRoToolbarItem : ToolbarItem
	{
		public CalleRoToolbarItem(): base()
		{
		}

		public string ResourceLanguage
		{
			get { return (string)GetValue(ResourceLanguageProperty); }
			set { SetValue(ResourceLanguageProperty, value); }
		}

		public static readonly BindableProperty ResourceLanguageProperty =
			BindableProperty.Create("ResourceLanguage",
									typeof(string),
									typeof(string), null, BindingMode.TwoWay);

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// This fallback text is shown when the lookup throws. An unmatched language code also
			// leaves it in place.
			string language = "#Resource not found";

			try
			{
				// With no key, the method returns early and leaves `Text` unchanged.
				if (ResourceLanguage == null)
					return;

				// The code is upper-cased first, so "ptBR" and "PTBR" both pick the same
				// resources.
				switch (LanguageHelper.Lang.ToUpper())
				{
					case "PTBR":
						language = AppResources.ResourceManager.GetString(ResourceLanguage);
						break;
					case "ENUS":
						language = Resource_Ingles.ResourceManager.GetString(ResourceLanguage);
						break;
					case "ESES":
						language = Resource_Espanhol.ResourceManager.GetString(ResourceLanguage);
						break;
					case "ITIT":
						language = Resource_Italiano.ResourceManager.GetString(ResourceLanguage);
						break;
					case "SKSK":
						language = Resource_Eslovaco.ResourceManager.GetString(ResourceLanguage);
						break;
                    case "RURU":
                        language = Resource_Russo.ResourceManager.GetString(ResourceLanguage);
                        break;
                    case "ZHHANS":
                        language = Resource_Chines.ResourceManager.GetString(ResourceLanguage);
                        break;
                }
				// `ResourceManager.GetString` returns null for a missing key, so `Text` can end up
				// null.
				Text = language;
			}
			catch (Exception)
			{	
				Text = language;
			}
		}
	}
}
