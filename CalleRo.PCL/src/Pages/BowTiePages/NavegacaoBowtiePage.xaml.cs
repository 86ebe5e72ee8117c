/*
 * Shows one bowtie's items split into subgroups in a list, and opens a task page when a subgroup
 * is tapped. The constructor sets the title and builds the list with AuxiliarBowtie.AgruparBowTie.
 * Tapping a row stores that group in BwAtual and subscribes to the child page's save event. Each
 * save then goes through Page_EventSalvar, which removes or replaces the item in its subgroup,
 * refreshes that row and passes the save on to this page's own subscribers.
 */
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.PCL.Auxiliar.BowtieAuxiliar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.BowTiePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavegacaoBowtiePage : ContentPage
    {
        List<BowtieGroup> BowtieGroup_;

        public List<BowtieGroup> BowtieGroups
        {
            get
            {
                return BowtieGroup_;
            }

            set
            {
                BowtieGroup_ = value;
                // Raises change notification so bindings to BowtieGroups update when the list is
                // swapped.
                OnPropertyChanged("BowtieGroups");
            }
        }

        /// <summary>
        /// Set on each tap and read by Page_EventSalvar to refresh the tapped group's count.
        /// </summary>
        public BowtieGroup BwAtual { get; set; }

        public NavegacaoBowtiePage(BowtieGroup Bowtie)
        {
            InitializeComponent();

            // Runs before PopularLv and reads the size of the application's main page.
            ConfigInicial();

            PopularLv(Bowtie);
        }

        void PopularLv(BowtieGroup Bowtie)
        {
            try
            {
                lblTitulo.Text = Bowtie.Descricao;

                BowtieGroups = new List<BowtieGroup>();

                BowtieGroups = AuxiliarBowtie.AgruparBowTie(Bowtie.BowTies);

                ((ListView)ListViewBowtie).ItemsSource = BowtieGroups;
            }
            catch (Exception)
            {}
        }

        void ConfigInicial()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                int x = Convert.ToInt32(Application.Current.MainPage.Width);
                int y = Convert.ToInt32(Application.Current.MainPage.Height);

                // Safe area is turned off only when the main page measures exactly 375 by 812; any
                // other size keeps the default.
                if (x == 375 && y == 812)
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);
                }
            }
        }

        void BtnVoltar_Tapped(object sender, EventArgs e)
        {
            var navigation = this.Navigation;
            navigation.PopAsync();
        }

        // Event for Delegate  
        public event SalvarDelegate EventSalvar;

        // Delegate Declaration  
        public delegate void SalvarDelegate(Bowtie Bowtie);

        async void LvBowtie_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            LoadingGrid.IsVisible = true;
            // The short wait lets the loading overlay show before navigation starts.
            await Task.Delay(200);

            await Task.Run(() =>
            {
                try
                {
                    var Bg = e.Item as BowtieGroup;

                    // Building and pushing the page are sent to the main thread because they touch
                    // UI objects.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BwAtual = Bg;

                        var Page = new BowtieTarefaPage(Bg.BowTies);

                        // Without this subscription, saves on the child page would never reach
                        // this list.
                        Page.EventSalvar += Page_EventSalvar;

                        var navigation = this.Navigation;
                        navigation.PushAsync(Page);

                        // Clearing the selection lets the same row be tapped again.
                        ListViewBowtie.SelectedItem = null;
                    });
                }
                catch (Exception)
                { }
            });

            LoadingGrid.IsVisible = false;
        }

        void Page_EventSalvar(Bowtie BowT)
        {
            try
            {
                if (BowT == null)
                {
                    return;
                }

                var List_ = ((ListView)ListViewBowtie).ItemsSource as List<BowtieGroup>;

                if (List_ == null)
                {
                    return;
                }

                // The group is found by matching its Descricao to the saved item's bowtie field,
                // then the item is found inside it by id.
                var GByBowiGp = List_.Where(x => x.Descricao == BowT.bowtie).FirstOrDefault();
                var indexByBowtie = GByBowiGp.BowTies.IndexOf(GByBowiGp.BowTies.Where(x => x.id == BowT.id).FirstOrDefault());

                // When login is not pending and conformidade is 0, the item leaves the list;
                // otherwise the saved copy replaces the old one in place.
                if (!App.BowtieLogin.Pendente && BowT.conformidade == 0)
                {
                    GByBowiGp.BowTies.RemoveAt(indexByBowtie);

                    // Pops only once every group is empty: with groups of 1 and 0 items, removing
                    // that one item raises the event and closes the page.
                    if (GByBowiGp.BowTies.Count == 0 && List_.Exists(x => x.BowTies.Count > 0) == false)
                    {
                        EventSalvar?.Invoke(BowT);
                        Navigation.PopAsync();
                        return;
                    }

                }
                else {
                    GByBowiGp.BowTies[indexByBowtie] = BowT;
                }

                // The count comes from BwAtual, the group opened by the last tap.
                GByBowiGp.Quantidade = BwAtual.BowTies.Count;
                GByBowiGp.CorFundo = AuxiliarBowtie.RetornarCorBowtie(GByBowiGp.BowTies);

                //- Atualizar a descrição 
                ((ListView)ListViewBowtie).ItemsSource = null;
                ((ListView)ListViewBowtie).ItemsSource = List_;

                // Forwards the saved item to whoever subscribed to this page.
                EventSalvar?.Invoke(BowT);
            }
            catch (Exception)
            { }
        }

    }
}
