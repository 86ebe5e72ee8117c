/*
 * Builds a detail page whose label shows the hierarchy text of the first stored unit of type
 * Unidade, read from the repository once when the page is created.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TabsPrediction
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhePDCPage : ContentPage
    {
        public DetalhePDCPage()
        {
            // This must run before the label is set, since it creates TXTHierarquia from the XAML.
            InitializeComponent();

            string strHierarquia = UnidadeAuxiliar.RetornarHierarquia(UnidadeRepository.Get().Where(x => x.Tipo == (int)Domain.Enums.TipoUnidade.Unidade).FirstOrDefault());
            TXTHierarquia.Text = strHierarquia;
        }
    }
}
