/*
 * Builds a page whose list view shows 25 generated rows, "Descricao: 0" through "Descricao: 24".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace CalleRo.PCL.Pages.TabsPrediction
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfluenciasPDCPage : ContentPage
	{
		public List<string> bindobj { get; set; }

		public InfluenciasPDCPage()
		{
			InitializeComponent();

			bindobj = new List<string>();

			for (int i = 0; i < 25; i++)
			{
				bindobj.Add("Descricao: " + i.ToString());
			}

			// A plain List raises no change events, so later edits to bindobj won't appear in the
			// view.
			lvInfluencias.ItemsSource = bindobj;
		}
	}
}
