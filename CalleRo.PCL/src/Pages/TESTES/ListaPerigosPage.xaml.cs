/*
 * Keeps a growing list of hazard mappings for this Xamarin.Forms page. The button resets and
 * pushes one reused PerigoPage, and each "MapeamentoPerigoADD" message adds a mapping with a built
 * hierarchy path and then pops the top page.
 */
using CalleRo.Domain;
using CalleRo.PCL.Auxiliar;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TESTES
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaPerigoPage : ContentPage
    {
        private ObservableCollection<MapeamentoPerigo> MapPerigos_;
        public ObservableCollection<MapeamentoPerigo> MapPerigos { get { return MapPerigos_; } set { MapPerigos_ = value; OnPropertyChanged(); } }
        public PerigoPage PerigoPg { get; set; }
        public ListaPerigoPage()
        {
            InitializeComponent();

            ConfigInicial();
        }

        private void ConfigInicial()
        {
            MapPerigos = new ObservableCollection<MapeamentoPerigo>();
            PerigoPg = new PerigoPage();

            // The subscriber key is App.Mensageira rather than this page, so removing it first
            // leaves exactly one handler, and building a newer page replaces the older handler.
            MessagingCenter.Unsubscribe<Mensageira, MapeamentoPerigo>(App.Mensageira, "MapeamentoPerigoADD");
            MessagingCenter.Subscribe<Mensageira, MapeamentoPerigo>(App.Mensageira, "MapeamentoPerigoADD", (sender, map) =>
            {
                try
                {
                    // For example, if RetornarHierarquia returns "Area" and Descricao is "Corte",
                    // _Hierarquia becomes "Area > Corte".
                    map.Tarefa._Hierarquia = UnidadeAuxiliar.RetornarHierarquia(map.Tarefa) + " > " + map.Tarefa.Descricao;
                    MapPerigos.Add(map);
                    Navigation.PopAsync();
                }
                catch (Exception)
                {
                }
            });
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // PerigoPg is created once and reused for every push, so it is cleared before each
            // visit.
            PerigoPg.LimparTela();

            Navigation.PushAsync(PerigoPg);
        }
    }
}
