/*
 * Shows the stored environments (Ambiente) as a checklist, ticks the ones whose OID is among the
 * strings passed to the constructor, filters them by description as the user types, and on save
 * raises SalvarEvent with the ticked ones before leaving the page. Pesquisa keeps the full loaded
 * set, while Lista is the bound, possibly filtered, set. Loading runs when the page appears, so
 * Pesquisa stays null until it finishes.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Controls.EntryComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.Tarefa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmbienteTarefaPage : ContentPage
    {
        public delegate void AmbienteSalvar(List<CalleRo.Domain.Entidades.Ambiente> Lista);
        /// <summary>
        /// Raised only by the save button, with the list of ticked environments.
        /// </summary>
        public event AmbienteSalvar SalvarEvent;
             
       private List<Domain.Entidades.Ambiente> Pesquisa { get; set; }      
        private List<Domain.Entidades.Ambiente> _Lista;
        public List<Domain.Entidades.Ambiente> Lista
        {
            get => _Lista;
            set
            {
                _Lista = value;
                OnPropertyChanged("Lista");
            }
        }

        private List<string> Selecionados { get; set; }
        /// <summary>
        /// AmbienteExistentes holds OIDs as strings; each is matched against OID.ToString() of the
        /// loaded items.
        /// </summary>
        public AmbienteTarefaPage(List<string> AmbienteExistentes)
        {
            InitializeComponent();
            Selecionados = AmbienteExistentes;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading runs off the UI thread; the results are assigned back on the main thread
            // because setting Lista raises OnPropertyChanged for the bound view.
            Task.Run(() =>
            {
                // A null list becomes empty here so the Contains check while loading does not
                // throw.
                Selecionados = Selecionados == null ? new List<string>() : Selecionados;
                CarregarAmbientes();
            });

        }        

        public async void CarregarAmbientes()
        {
            try
            {              
                var AmbientesDevice = AmbienteRepository.Get();

                // With no data, Lista and Pesquisa keep their previous values, which is null on
                // the first load.
                if (AmbientesDevice == null) return;

                //PREENCHE O AMBIENTE QUE JÁ ESTÁ SELECIONADO
                AmbientesDevice.Where(x => Selecionados.Contains(x.OID.ToString())).ToList().ForEach(y => y.Flegado = true);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Both are new List instances, so later reassigning Lista never replaces
                    // Pesquisa.
                    Lista = new List<Domain.Entidades.Ambiente>(AmbientesDevice);
                    Pesquisa = new List<Domain.Entidades.Ambiente>(AmbientesDevice);
                });
            }
            catch (System.Exception e)
            {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Info", "Erro: " + e.Message, "OK"));
            }
        }

        async void BTNSalvar_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only the ticked environments are handed back, taken from the full Pesquisa set. When
                // a filter is active, ticked items that it hides are still included.
                List<Domain.Entidades.Ambiente> AmbientesSelecionados = Pesquisa.Where(x => x.Flegado).ToList();

                // A subscriber must be attached before saving; otherwise this call throws and the
                // catch shows the message, and the page stays open.
                SalvarEvent(AmbientesSelecionados);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Info", "Erro: " + ex.Message, "OK");
            }
        }

        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                var Selecionado = sender as CheckBox;

                if (Selecionado == null) return;
                // Each checkbox's ClassId is expected to carry its environment's OID as a string.
                if (string.IsNullOrEmpty(Selecionado.ClassId)) return;

                var OID = Selecionado.ClassId;

                // Only the visible Lista is searched, and the first matching OID wins.
                var Ambiente = Lista.Where(x => x.OID.ToString() == OID).FirstOrDefault();

                if (Ambiente == null) return;

                Ambiente.Flegado = Selecionado.IsChecked;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Info", "Erro: " + ex.Message, "OK");
            }
        }

        private async void BTNVoltar_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Info", "Erro: " + ex.Message, "OK");
            }
        }

        private async void TXTPesquisa_Changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clearing the text restores a fresh copy of the full set.
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    Lista = new List<Domain.Entidades.Ambiente>(Pesquisa);
                    return;
                }

                string Descricao = e.NewTextValue;

                // The match is case-insensitive through ToUpper on both sides. For example, "sal"
                // matches "Sala 2".
                Lista = Pesquisa.Where(x => x.Descricao.ToUpper().Contains(Descricao.ToUpper())).ToList();
                Lista = new List<Domain.Entidades.Ambiente>(Lista);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Info", "Erro: " + ex.Message, "OK");
            }
        }
    }
}
