/*
 * Tabbed page tied to a Unidade: the constructor builds the XAML controls, fills PerigosPDCPage
 * with a Unidade fetched from the repository, then stores the given unidade.
 */
using CalleRo.PCL.Banco;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionRootPage : TabbedPage
    {
        public Unidade Unidade { get; set; }
        
        public PredictionRootPage(Unidade unidade)
        {
		    InitializeComponent();

            // The record fetched here comes from fixed arguments, not from the unidade parameter.
            Unidade perigoArea = Banco.Repositorios.UnidadeRepository.RetornarPorOIDeTipo(518,1);

            PerigosPDCPage.ContruirTela(perigoArea,0);

            this.Unidade = unidade;
        }
    }
}
