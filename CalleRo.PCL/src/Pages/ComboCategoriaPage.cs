/*
 * Lists category variables so the user can pick a risk option for each one, then returns the
 * completed list to the caller. Every risk option is loaded once at construction. Tapping a row
 * opens ComboListPage with only that variable's options, and the chosen option is written onto the
 * matching entry of the list that was passed in. The confirm button raises ItemSelecionado and
 * closes the page only when every entry has an option with a nonzero OID.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    public partial class ComboCategoriaPage : ContentPage
    {
        #region Public Delegates

        public delegate void OnItemSelecionado(List<VariavelCategoria> Lista);

        #endregion Public Delegates

        #region Public Events

        /// <summary>
        /// Receives the same list instance that was given to the constructor, with the chosen
        /// options set on its entries.
        /// </summary>
        public event OnItemSelecionado ItemSelecionado;

        #endregion Public Events

        #region Private Properties

        private List<OpcaoVariavelRisco> Opcoes { get; set; }

        /// <summary>
        /// Same reference as the constructor argument, so each choice changes the caller's list
        /// directly.
        /// </summary>
        private List<VariavelCategoria> ListaRetornar { get; set; }

        #endregion Private Properties

        #region Public Constructors

        public ComboCategoriaPage(List<VariavelCategoria> ListaCategoria)
        {
            this.InitializeComponent();
            Opcoes = OpcaoVariavelRiscoRepository.Get();

            NavigationPage.SetBackButtonTitle(this, "");
            ListaRetornar = ListaCategoria;
            LVItens.ItemsSource = ListaCategoria;
        }

        #endregion Public Constructors

        #region Private Methods

        private void LVItens_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var Variavel = e.SelectedItem as VariavelCategoria;

                // Only options whose Variavel equals the tapped entry's variable OID are offered.
                var Page = new CalleRo.PCL.Controls.ComboListPage(Opcoes.Where(x => x.Variavel == Variavel.Variavel.OID).ToList());
                Page.ItemSelecionado += Page_ItemSelecionado;
                this.Navigation.PushAsync(Page);
                NavigationPage.SetBackButtonTitle(Page, "");
                // Clearing the selection lets the same row be tapped again; the null check above
                // ignores the event this reset raises.
                LVItens.SelectedItem = null;
            }
        }

        private void Page_ItemSelecionado(object sender, CalleRo.PCL.EvenArgs.ItemSelecionadoEventArgs e)
        {
            var Opcao = e.ItemSelecionado as OpcaoVariavelRisco;

            // Finds the first entry whose variable OID matches the chosen option.
            var Pai = this.ListaRetornar.Where(x => x.Variavel.OID == Opcao.Variavel).FirstOrDefault();

            Pai.Opcao = Opcao;

            // Setting ItemsSource to null and back forces the list to redraw the updated options.
            LVItens.ItemsSource = null;
            LVItens.ItemsSource = this.ListaRetornar;
        }

        private void Handle_Clicked(object sender, System.EventArgs e)
        {
            // An entry with no option, or with an option whose OID is 0, counts as unfilled and
            // blocks the return.
            if (ListaRetornar.Where(x => x.Opcao == null || (x.Opcao != null && x.Opcao.OID == 0)).FirstOrDefault() == null)
            {
                ItemSelecionado?.Invoke(ListaRetornar);
                this.Navigation.PopAsync();
            }
            else
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Preencha todas as variaveis", LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        #endregion Private Methods
    }
}
