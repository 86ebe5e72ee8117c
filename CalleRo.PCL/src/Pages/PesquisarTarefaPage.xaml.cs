/*
 * A Xamarin.Forms page that loads tasks (Unidade items) on a background thread and gives each one
 * a hierarchy string. It then groups the tasks by distinct non-empty hierarchy into
 * HierarquiaETarefas entries bound to a list view, and a search bar filters those groups by
 * description. The constructor must run ConfigInicial before PopularListView, because the load
 * adds to collections that ConfigInicial creates. Tapping a cell publishes its ClassId through
 * MessagingCenter. The hardware back button and the toolbar both show a loading overlay and then
 * pop the page.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PesquisarTarefaPage : ContentPage
    {
        List<Unidade> Tarefas_;
        public List<Unidade> Tarefas
        {
            get { return Tarefas_; }
            set { Tarefas_ = value; OnPropertyChanged("Tarefas"); }
        }

        public List<string> Hierarquias
        {
            get;
            set;
        }

        ObservableCollection<HierarquiaETarefas> ListaTarefas_;
        public ObservableCollection<HierarquiaETarefas> ListaTarefas
        {
            get { return ListaTarefas_; }
            set { ListaTarefas_ = value; OnPropertyChanged("ListaTarefas"); }
        }

        ObservableCollection<HierarquiaETarefas> ListaTarefasFiltrada_;
        public ObservableCollection<HierarquiaETarefas> ListaTarefasFiltrada
        {
            get { return ListaTarefasFiltrada_; }
            set { ListaTarefasFiltrada_ = value; OnPropertyChanged("ListaTarefasFiltrada"); }
        }

        public PesquisarTarefaPage()
        {
            InitializeComponent();

            ConfigInicial();

            PopularListView();
        }

        private void ConfigInicial()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            NavigationPage.SetBackButtonTitle(this, "");

            On<iOS>().SetUseSafeArea(true);

            // These collections are created here because PopularListView and SearchBar_TextChanged
            // add to them and clear them without checking for null.
            ListaTarefas = new ObservableCollection<HierarquiaETarefas>();
            Hierarquias = new List<string>();
            ListaTarefasFiltrada = new ObservableCollection<HierarquiaETarefas>();
        }

        void PopularListView()
        {
            Task.Run(() =>
            {
                // This runs on a worker thread, so the page's controls are not touched until the
                // BeginInvokeOnMainThread block.
                Tarefas = UnidadeRepository.GetTarefa();

                foreach (var item in Tarefas)
                {
                    item._Hierarquia = UnidadeAuxiliar.RetornarHierarquia(item);
                }
                // The clear runs only after every task's hierarchy has been computed, so each
                // RetornarHierarquia call sees TodasUnidades as it was before the clear.
                UnidadeAuxiliar.TodasUnidades.Clear();

                // Only empty strings are dropped, so tasks whose hierarchy is "" appear in no
                // group. For example, hierarchies "A", "A", "", "B" give ["A", "B"].
                Hierarquias = Tarefas.Select(x => x._Hierarquia).Distinct().Where(x => x != "").ToList();

                // ListaTarefas is bound to the list view, so it is filled on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var hierarquia in Hierarquias)
                    {
                        // If building one group throws, only that hierarchy is skipped and the
                        // loop continues with the rest.
                        try
                        {
                            HierarquiaETarefas htarefa = new HierarquiaETarefas();

                            htarefa.Hierarquia = hierarquia;

                            htarefa.Tarefas.AddRange(Tarefas.Where(x => x._Hierarquia == hierarquia).ToList());

                            ListaTarefas.Add(htarefa);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The spinner is swapped for the list only after all groups have been added.
                    ActLoading.IsVisible = false;
                    lvTarefas.IsVisible = true;
                });
            });
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or null text puts back the full grouped list.
            if (string.IsNullOrEmpty(e.NewTextValue))
                lvTarefas.ItemsSource = ListaTarefas;
            else
            {
                // The same filtered collection is reused and rebuilt on every keystroke.
                ListaTarefasFiltrada.Clear();

                foreach (HierarquiaETarefas item1 in ListaTarefas)
                {
                    HierarquiaETarefas htarefa = new HierarquiaETarefas();

                    // The match is case-insensitive because both sides are lowered. For example,
                    // typing "Lav" matches a description "lavar". Groups with no matching task are
                    // left out.
                    if (item1.Tarefas.Any(x => x.Descricao.ToLower().Contains(e.NewTextValue.ToLower())))
                    {
                        htarefa.Hierarquia = item1.Hierarquia;

                        // New group objects are built, so the entries in ListaTarefas keep their
                        // full task lists.
                        htarefa.AddRange(item1.Tarefas.Where(u => u.Descricao.ToLower().Contains(e.NewTextValue.ToLower())).ToList());

                        ListaTarefasFiltrada.Add(htarefa);
                    }
                }
                lvTarefas.ItemsSource = ListaTarefasFiltrada;
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            // The tapped cell's ClassId is sent unchanged as the message payload.
            string tarefa = (sender as ViewCell).ClassId;

            MessagingCenter.Send(new Mensageira(), "TarefaSelecionada", tarefa);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press. Navigation is then handled by the
            // same handler the toolbar uses.
            CalleRoToolbar_VoltarClicked(this, new EventArgs());

            return true;
        }

        private async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            // The overlay stays visible for 200 ms before the page is popped.
            loadingGrid.IsVisible = true;
            await Task.Delay(200);
            await Navigation.PopAsync();
        }
    }
}
