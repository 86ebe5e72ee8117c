/*
 * Keeps a list of observation texts for a tab page. Entries are added through options chosen on a
 * pushed page and removed with per-item buttons. Every change copies the list into a new one and
 * assigns it through the property setter, so the change notification fires. ConfigInicial makes
 * sure the list is not null, which both handlers need when they copy it. MostrarPopUp shows or
 * hides a syncing overlay.
 */
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.LOTOPages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabObservacoes : ContentPage
    {
        private List<string> Observacoes_;
        public List<string> Observacoes
        {
            get
            {
                return this.Observacoes_;
            }

            set
            {
                this.Observacoes_ = value;
                // Bound views are told about changes only when a new list is assigned here;
                // calling Add or Remove on the existing list raises no notification.
                OnPropertyChanged("Observacoes");
            }
        }

        private bool ModoEdicao_;
        public bool ModoEdicao
        {
            get
            {
                return this.ModoEdicao_;
            }

            set
            {
                this.ModoEdicao_ = value;
                OnPropertyChanged("ModoEdicao");
            }
        }

        public TabObservacoes()
        {
            InitializeComponent();
        }

        public void ConfigInicial()
        {
            if (Observacoes == null)
            {
                Observacoes = new List<string>();
            }
            lblHierarquia.Text = LOTOSAuxiliar.HierarquiaLotoAtual;
        }

        private void btnNovo_Clicado(object sender, System.EventArgs e)
        {
            // Unsubscribing first stops repeated taps from stacking several handlers on the same
            // message.
            MessagingCenter.Unsubscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas");
            MessagingCenter.Subscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas", (msg, Opcoes) =>
            {
                try
                {
                    // The current entries and the chosen ones are merged and sorted
                    // alphabetically, with duplicates kept: ["b"] plus ["a","b"] gives
                    // ["a","b","b"].
                    List<string> ListaAntiga = new List<string>();
                    ListaAntiga.AddRange(Observacoes);
                    ListaAntiga.AddRange(Opcoes);
                    Observacoes = ListaAntiga.OrderBy(x => x).ToList();
                    // Closes the options page once its selection has been received.
                    Navigation.PopAsync();
                }
                catch (System.Exception ex) { }
            }
            , null);

            var observacoes = LOTOAuxiliarRepository.RetornarObservacoes().Select(x => x.Descricao).ToList();
            Navigation.PushAsync(new LotoOpcoesPage());
        }

        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                // Clearing first leaves only one popup in the overlay when this is called again.
                stackPopUpFrame.Children.Clear();
                var popUp = new CalleRoPopUpFrame(LangHelperPCL.GetText("lblSyncing").Replace(".", ""), new string[] { "uploadcloud.png", "downloadcloud.png" }, true) { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };
                popUp.AnimarPopUp();
                stackPopUpFrame.Children.Add(popUp);
                stackPopUpFrame.IsVisible = true;
            }
            else
            {
                stackPopUpFrame.IsVisible = false;
                stackPopUpFrame.Children.Clear();
            }
        }

        private void RemoverObservacao_Clicked(object sender, System.EventArgs e)
        {
            // The button's ClassId holds the observation text; List.Remove drops only its first
            // match, so a duplicate stays.
            var classeID = (sender as Syncfusion.XForms.Buttons.SfButton).ClassId;
            List<string> ListaAntiga = new List<string>();
            ListaAntiga.AddRange(Observacoes);
            ListaAntiga.Remove(classeID);
            Observacoes = ListaAntiga;
        }
    }
}
