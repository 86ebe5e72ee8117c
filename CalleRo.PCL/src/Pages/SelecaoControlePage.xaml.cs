/*
 * Shows a selectable list of Controle items, leaving out those whose OIDs appear in a
 * semicolon-separated string, and narrows the rest by a description search. The constructor copies
 * the incoming list. CarregarControles then removes the already-selected OIDs on a background task
 * before publishing the list. The search handler filters that same trimmed copy, and a tapped item
 * is broadcast through MessagingCenter under "ControleSelecionado".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Pages
{
    public partial class SelecaoControlePage : ContentPage
    {

        /// <summary>
        /// Every assignment also stops the activity indicator and raises change notification for
        /// binding, so publishing a list ends the loading state.
        /// </summary>
        public List<Controle> Controles
        {
            get { return Controles_; }
            set
            {
                Controles_ = value;
                actLv.IsRunning = false;                
                OnPropertyChanged("Controles");
            }
        }
        List<Controle> Controles_;
        List<Controle> TodosControles;
        private List<Controle> ControlesFiltrados;
        private string OIDControlesSelecionados;

        public SelecaoControlePage(List<Controle> Controles, string OIDSelecionados)
        {
            InitializeComponent();
            // Copied so that RemoveAll in CarregarControles does not alter the caller's list.
            TodosControles = new List<Controle>(Controles);
            OIDControlesSelecionados = OIDSelecionados;
        }

        public async void CarregarControles()
        {

            await Task.Run(() =>
            {
                var lstControlesSelecionados = RetornarControlesJaSelecionados(OIDControlesSelecionados);


                foreach (var OID in lstControlesSelecionados)
                    TodosControles.RemoveAll(x => x.OID == OID);

                
            });

            Controles = TodosControles;
            actLv.IsRunning = false;
            LvControles.IsVisible = true;
        }

        /// <summary>
        /// Parses "3;7;" into [3, 7], skipping empty parts; a null or empty string, or any part
        /// that is not an integer, yields an empty list.
        /// </summary>
        List<int> RetornarControlesJaSelecionados(string OidSelecionados)
        {
            try
            {
                if (string.IsNullOrEmpty(OidSelecionados))
                {
                    return new List<int>();
                }

                return OidSelecionados.Split(';').ToList().Where(x => !string.IsNullOrEmpty(x)).ToList().Select(int.Parse).ToList();
            }
            catch (Exception)
            {

                return new List<int>();
            }
        }

        private void Voltar_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            LvControles.IsVisible = false;
            actLv.IsRunning = true;
            await Task.Run(() =>
            {
                try
                {
                    // Clearing the search restores the whole working list.
                    if (e.NewTextValue == string.Empty)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Controles = TodosControles;
                        });
                        return;
                    }
                    else
                    {
                        // Case-insensitive substring match, so "bo" matches "Bomba"; selected OIDs
                        // are absent here only if CarregarControles has already run.
                        ControlesFiltrados = TodosControles.Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();
                        // The Controles setter touches UI elements, so the assignment is posted to
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Controles = ControlesFiltrados;
                        });
                    }
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Controles = TodosControles;
                    });
                }
            });
            actLv.IsRunning = false;
            LvControles.IsVisible = true;
        }
        private void LvControles_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Subscribers receive the tapped item, or null when it is not a Controle.
            MessagingCenter.Send<TESTES.Mensageira, Controle>(App.Mensageira, "ControleSelecionado", e.Item as Controle);
        }
    }
}
