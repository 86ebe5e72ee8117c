/*
 * Shows one week of bowtie items, grouped by unit, in a list filled from BowtieService for the
 * seven days that start at DataInicio. The constructor fills the labels and snaps DataInicio to a
 * week start through RetornarSemana. It then wires pull-to-refresh and loads. The week arrows move
 * DataInicio by seven days, and the filter frame toggles App.BowtieLogin.Pendente; each then
 * reloads through CarregarBowTies. Tapping a group opens NavegacaoBowtiePage, and its EventSalvar
 * handler patches the shown list in place instead of fetching again.
 */
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.PCL.Auxiliar.BowtieAuxiliar;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.BowTiePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InicioBowtiePage : ContentPage
    {
        private List<BowtieGroup> BowtieGroups_;
        private DateTime DataInicio_;

        private MasterDetailPage MDPage { get; set; }
        public BowtieGroup BwAtual { get; set; }

        public List<BowtieGroup> BowtieGroups
        {
            get { return BowtieGroups_; }
            set { BowtieGroups_ = value; OnPropertyChanged("BowtieGroups"); }
        }

        /// <summary>
        /// The setter also writes both range labels, so DataInicio can only be set after
        /// InitializeComponent has created them. The end label uses AddDays(6), so the range shown
        /// covers seven days counting the start.
        /// </summary>
        public DateTime DataInicio
        {
            get { return DataInicio_; }
            set
            {
                DataInicio_ = value;
                lblDataInicio.Text = value.ToString("dd/MM");
                lblDataFim.Text = value.AddDays(6).ToString("dd/MM");
            }
        }

        public InicioBowtiePage(MasterDetailPage MdPg)
        {
            try
            {
                InitializeComponent();
                LBLSync.Text = LangHelperPCL.GetText("lblSendingData");
                // Starts from now; ConfigInicial then moves this to the week start before the
                // first load.
                DataInicio = DateTime.Now;
                MDPage = MdPg;
                ConfigInicial();

                CarregarBowTies();
            }
            catch (Exception ex) { }
        }

        private void frmFiltrar_Tapped(object sender, EventArgs e)
        {
            // ClassId holds the filter toggle as a string. Only "0" turns the filter on; any other
            // value turns it off.
            if (frmFiltrar.ClassId == "0")
            {
                frmFiltrar.ClassId = "1";
                App.BowtieLogin.Pendente = true;
                imgFiltro.Opacity = 1;
            }
            else
            {
                frmFiltrar.ClassId = "0";
                App.BowtieLogin.Pendente = false;
                imgFiltro.Opacity = 0.3;
            }

            CarregarBowTies();
        }

        private void ConfigInicial()
        {
            try
            {
                NavigationPage.SetBackButtonTitle(this, "");
                if (Device.RuntimePlatform == Device.iOS)
                {
                    int width = Convert.ToInt32(Application.Current.MainPage.Width);
                    int height = Convert.ToInt32(Application.Current.MainPage.Height);
                    // Safe area is turned off only for exactly this width and height on iOS; every
                    // other size keeps the default.
                    if (width == 375 && height == 812)
                    {
                        Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);
                    }
                }

                // The fetch range in CarregarBowTies is built from this snapped value, not from
                // the current day.
                this.DataInicio = Auxiliar.AuxiliarGeral.RetornarSemana(this.DataInicio, DayOfWeek.Sunday);

                ListViewBowtie.RefreshCommand = new Command(() =>
                {
                    RecarregarBowTie();
                });
            }
            catch (Exception ex) { }
        }
        private async void CarregarBowTies()
        {
            try
            {
                BowtieGroups = new List<BowtieGroup>();

                // During pull-to-refresh the list's own spinner is showing, so the overlay appears
                // only for other loads.
                if (!ListViewBowtie.IsRefreshing)
                    LoadingGrid.IsVisible = true;

                await Task.Run(() =>
                {
                    try
                    {
                        // Runs on a background thread and sends the pending flag with the
                        // seven-day range. The URL comes from the logged-in user's config.
                        List<Bowtie> Bowties = BowtieService.Get(new BowtieGet(DataInicio, DataInicio.AddDays(6), App.BowtieLogin.Pendente), App.UsuarioLogado.Config.BowtieTarefasGetURL);
                        // BowtieGroups is assigned here, off the UI thread, so its
                        // property-changed notice is raised from this thread.
                        BowtieGroups = AuxiliarBowtie.AgruparBowTieUnidade(Bowties);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LBLSync.Text = LangHelperPCL.GetText("lblSyncCompleted") + DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                            // Clearing ItemsSource before assigning makes the list rebind.
                            ListViewBowtie.ItemsSource = null;
                            ListViewBowtie.ItemsSource = BowtieGroups;
                            LoadingGrid.IsVisible = false;
                            ListViewBowtie.IsRefreshing = false;
                        });
                    }
                    catch (Exception e)
                    {
                        // On failure the sync label shows the error, the list is emptied so no
                        // other week's items remain, and both the loading overlay and the
                        // pull-to-refresh spinner are cleared so the page does not stay blocked.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LBLSync.Text = LangHelperPCL.GetText("lblSyncingError");
                            ListViewBowtie.ItemsSource = null;
                            LoadingGrid.IsVisible = false;
                            ListViewBowtie.IsRefreshing = false;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches failures outside the task; the pull-to-refresh spinner is not reset on
                // this path.
                LBLSync.Text = LangHelperPCL.GetText("lblSyncingError");
                LoadingGrid.IsVisible = false;
            }
        }

        public void imgMenu_Clicked(object sender, EventArgs e)
        {
            MDPage.IsPresented = true;
        }

        private void BtnSemanaLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Goes one week back. The setter updates the labels before the reload reads
                // DataInicio.
                DataInicio = DataInicio.AddDays(-7);
                CarregarBowTies();
            }
            catch (Exception ex) { }
        }

        private void BtnSemanaRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                DataInicio = DataInicio.AddDays(7);
                CarregarBowTies();
            }
            catch (Exception ex) { }
        }

        private async void ListViewBowtie_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item == null)
                    return;

                // The overlay is hidden again once the task ends, which can happen before the
                // queued navigation on the main thread has run.
                LoadingGrid.IsVisible = true;

                await Task.Run(() =>
                {
                    try
                    {
                        BowtieGroup Bg = e.Item as BowtieGroup;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BwAtual = Bg;
                            NavegacaoBowtiePage Nbp = new NavegacaoBowtiePage(Bg);
                            Navigation.PushAsync(Nbp);
                            // Saves made on the pushed page are handed to Page_EventSalvar, so
                            // this page can update without a new fetch.
                            Nbp.EventSalvar += Page_EventSalvar;
                            ListViewBowtie.SelectedItem = null;
                        });
                    }
                    catch (Exception ex) { }
                });
                LoadingGrid.IsVisible = false;
            }
            catch (Exception ex) { }
        }

        private void Page_EventSalvar(Bowtie BowT)
        {
            try
            {
                if (BowT == null)
                    return;

                // Works on the list object that is bound right now, so any changes show up after
                // the rebind below.
                List<BowtieGroup> Itens = ListViewBowtie.ItemsSource as List<BowtieGroup>;
                if (Itens == null) return;

                // The group is found by matching Descricao to the saved item's unidade, and the
                // item by id. If there is no group, Bwg is null; if there is no item, index is -1.
                // Either way the next step throws, and the catch leaves the list as it was.
                BowtieGroup Bwg = Itens.Where(x => x.Descricao == BowT.unidade).FirstOrDefault();
                int index = Bwg.BowTies.IndexOf(Bwg.BowTies.Where(x => x.id == BowT.id).FirstOrDefault());

                // When the filter is off and the saved item has conformidade 0, the item is
                // removed from its group; in every other case the stored item is replaced.
                if (App.BowtieLogin.Pendente == false && BowT.conformidade == 0)
                {
                    Bwg.BowTies.RemoveAt(index);
                    if (Bwg.BowTies.Count == 0)
                    {
                        // A group left empty is removed from the list, and the method returns
                        // before the count and colour refresh.
                        Itens.Remove(Bwg);
                        ListViewBowtie.ItemsSource = null;
                        ListViewBowtie.ItemsSource = Itens;
                        return;
                    }
                }
                else
                {
                    Bwg.BowTies[index] = BowT;
                }

                // The group's count and background colour are worked out again from the items that
                // remain.
                Bwg.Quantidade = Bwg.BowTies.Count;
                Bwg.CorFundo = AuxiliarBowtie.RetornarCorBowtie(Bwg.BowTies);
                // Itens is the same object that is already bound, so clearing ItemsSource first is
                // what makes the list show the changes.
                ListViewBowtie.ItemsSource = null;
                ListViewBowtie.ItemsSource = Itens;
            }
            catch (Exception ex) { }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page stays open.
            return true;
        }
        private void RecarregarBowTie()
        {
            try
            {
                // Setting IsRefreshing first makes CarregarBowTies skip the loading overlay.
                ListViewBowtie.IsRefreshing = true;
                CarregarBowTies();
            }
            catch (Exception e)
            {
                ListViewBowtie.IsRefreshing = false;
                LoadingGrid.Opacity = 1;
            }
        }
    }
}
