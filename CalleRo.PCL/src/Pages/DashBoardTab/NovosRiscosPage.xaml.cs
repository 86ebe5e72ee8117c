/*
 * Builds a list of risk entries for the page's bindings and opens a mapping-result page when an
 * entry is tapped. Popular creates seven entries, each pointing at one of four shared risk levels
 * with a random count, then publishes the list through NovosRiscos so bindings refresh once. The
 * tap handler shows a loading overlay, loads the first mapping result for unit 1, pushes a detail
 * page and hides the overlay whether or not that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleRo.PCL.Pages.DashBoardTab;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.Resultados;

namespace CalleRo.PCL.Pages.DashBoardTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NovosRiscosPage : ContentPage
    {
        /// <summary>
        /// Backing list that Popular fills directly, so adding items raises no change notification.
        /// </summary>
        List<DashBoardTabPage.NovoRisquinho> NovosRiscos_;

        public List<DashBoardTabPage.NovoRisquinho> NovosRiscos
        {
            get
            {
                return NovosRiscos_;
            }
            set
            {
                // There is no equality check, so assigning the same list still raises
                // PropertyChanged, and Popular relies on this.
                NovosRiscos_ = value;
                OnPropertyChanged("NovosRiscos");
            }
        }

        public NovosRiscosPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Four shared level styles that entries reuse by reference, so several entries can point
        /// at the same object (r1 is used three times).
        /// </summary>
        DashBoardTabPage.risquinho r1 = new DashBoardTabPage.risquinho { Cor = Color.Green, Cortexto = Color.White, Descricao = "Baixo" };
        DashBoardTabPage.risquinho r2 = new DashBoardTabPage.risquinho { Cor = Color.Yellow, Cortexto = Color.Black, Descricao = "Moderado" };
        DashBoardTabPage.risquinho r3 = new DashBoardTabPage.risquinho { Cor = Color.Orange, Cortexto = Color.Black, Descricao = "Medio alto" };
        DashBoardTabPage.risquinho r4 = new DashBoardTabPage.risquinho { Cor = Color.Red, Cortexto = Color.White, Descricao = "Alto" };

        public void Popular()
        {
            NovosRiscos_ = new List<DashBoardTabPage.NovoRisquinho>();
            Random r = new Random();
            // Next(0, 50) excludes its upper bound, so each value falls between 0 and 49.
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r1,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r2,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r3,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r4,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r1,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r1,
                Valor = r.Next(0, 50)
            });
            NovosRiscos.Add(new DashBoardTabPage.NovoRisquinho
            {
                Risco = r2,
                Valor = r.Next(0, 50)
            });
            // Reassigning the same list raises PropertyChanged once, after all seven items exist.
            NovosRiscos = NovosRiscos_;
        }

        private async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            LoadingGrid.IsVisible = true;
            // The short delay lets the overlay draw before the repository calls run.
            await Task.Delay(200);
            try
            {
                UnidadeRepository.GetUnidadeByOID(1);
                var resumoResultado = ResultadoMapeamentoRepository.RetornarResultadoComUnidade(1).FirstOrDefault();
                var visao = new ConsultaMapeamentoPage(resumoResultado);
                await Navigation.PushAsync(visao);
                LoadingGrid.IsVisible = false;
            }
            catch
            {
                // Any exception is swallowed here and no navigation happens, so the overlay is
                // hidden to keep the page usable.
                LoadingGrid.IsVisible = false;
            }
        }
    }
}
