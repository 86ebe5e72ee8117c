/*
 * A Xamarin.Forms page that lists task characterizations from the repository, filters them by
 * description, and hands the one the user picks or creates back to its caller through
 * EventCaracterizacao before popping itself. Lista is the bound list the view shows, and Pesquisa
 * keeps the full loaded set that each search filters from. Loading runs on a background task and
 * then switches to the main thread, so searching only works on loaded data once Pesquisa has been
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.Tarefa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarefaCaracterizacaoPage : ContentPage
    {
        /// <summary>
        /// Callers subscribe to learn which item was chosen or newly saved; a handler must be
        /// attached before an item is selected or saved.
        /// </summary>
        public delegate void DelegateCaracterizacao(TarefaCaracterizacao Tarefa);
        public event DelegateCaracterizacao EventCaracterizacao;

        public Unidade Unidade { get; set; }

        private List<TarefaCaracterizacao> _Lista;
        /// <summary>
        /// Unfiltered copy of the loaded items, so clearing or changing the search always starts
        /// again from the full set.
        /// </summary>
        private List<TarefaCaracterizacao> Pesquisa
        {
            get;
            set;
        }
        public List<TarefaCaracterizacao> Lista
        {
            get { return _Lista; }
            // Raising the change notification lets bound views refresh, but only when the list is
            // reassigned, not when it is changed in place.
            set { _Lista = value; OnPropertyChanged(nameof(Lista)); }
        }

        public TarefaCaracterizacaoPage(Unidade Unidade)
        {
            InitializeComponent();
            this.Unidade = Unidade;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The repository read runs off the UI thread, and the list reloads each time the page
            // appears, including on return from the add page.
            Task.Run(() => CarregarCaracterizacoes());
        }

        public async void CarregarCaracterizacoes()
        {
            try
            {
                var carregadas = TarefaCaracterizacaoRepository.Get();
                // Lista raises a property change for the bound view, so it and Pesquisa are set on
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Lista = carregadas;
                    Pesquisa = new List<TarefaCaracterizacao>(Lista);
                });
            }
            catch (Exception EX)
            {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Info", "Erro: " + EX.Message, "OK"));
            }
        }
        private async void BTNNovaTarefa_Tapped(object sender, EventArgs e)
        {
            try
            {
                var page = new AdicionarTarefaPage(this.Unidade);
                // The add page raises this on save and passes the new item as sender.
                page.EventoBotaoSalvar += Page_EventoBotaoSalvar;

                await Navigation.PushAsync(page);
            }
            catch (Exception EX)
            {
                await DisplayAlert("Info", "Erro: " + EX.Message, "OK");
            }
        }
        private async void Page_EventoBotaoSalvar(object sender, EventArgs e)
        {
            try
            {
                var tarefa = sender as TarefaCaracterizacao;
                var AddTarefa = TarefaCaracterizacaoRepository.InserirTarefa(tarefa);
                // A false result becomes the localized message shown in the catch, so the event is
                // not raised and this page stays open.
                if(!AddTarefa)
                    throw new Exception(LangHelperPCL.GetText("MsgErroTarefaExistente"));

                EventCaracterizacao(tarefa);
                await Navigation.PopAsync();
            }
            catch (Exception EX)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), EX.Message ?? "", LangHelperPCL.GetText("LOGIN_BOTAOOK"));
            }
        }
        private async void LVTarefaCaracterizacao_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                //Verifica se o item veio null por algm motivo
                if (e.SelectedItem == null)
                    return;

                TarefaCaracterizacao item = e.SelectedItem as TarefaCaracterizacao;
                if (item == null)
                    return;

                EventCaracterizacao.Invoke(item);
                await Navigation.PopAsync();
            }
            catch (Exception EX)
            {
                await DisplayAlert("Info", "Erro: " + EX.Message, "OK");
            }
        }
        private async void BTNVoltar_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception EX)
            {
                await DisplayAlert("Info", "Erro: " + EX.Message, "OK");
            }
        }

        private async void TXTPesquisa_Changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                //Carrega uma nova lista caso o campo editavel fique vazio
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    Lista = new List<TarefaCaracterizacao>(Pesquisa);
                    return;
                }

                //Modifica a lista por uma lista com o valor filtrado
                string Descricao = e.NewTextValue;
                // Both sides are upper-cased, so the match ignores case: typing "pin" matches
                // "Pintura" because "PINTURA" contains "PIN".
                Lista = Pesquisa.Where(x => x.Descricao.ToUpper().Contains(Descricao.ToUpper())).ToList();
                Lista = new List<TarefaCaracterizacao>(Lista);
            }
            catch (Exception EX)
            {
                await DisplayAlert("Info", "Erro: " + EX.Message, "OK");
            }
        }
    }
}
