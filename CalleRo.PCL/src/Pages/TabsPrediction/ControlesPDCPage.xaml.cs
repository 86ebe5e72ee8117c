/*
 * Xamarin.Forms page that loads its compiled XAML, then passes the first unit returned by
 * UnidadeRepository to ConstruirTela.
 */
using CalleRo.PCL.Banco.Repositorios;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TabsPrediction
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ControlesPDCPage : ContentPage
	{
		private Unidade UnidadeSelecionada { get; set; }
		private List<StackLayout> ListStack { get; set; }
		public ControlesPDCPage()
		{
			InitializeComponent();
			ListStack = new List<StackLayout>();
			// FirstOrDefault gives the default value when the repository returns no units, so
			// ConstruirTela must handle that case.
			ConstruirTela(UnidadeRepository.Get().FirstOrDefault());
		}

		public void ConstruirTela(Unidade Unidade)
		{
		}
	}
}
