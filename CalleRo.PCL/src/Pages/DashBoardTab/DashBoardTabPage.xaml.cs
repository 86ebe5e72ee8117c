/*
 * Builds a tabbed dashboard page that, once its XAML is loaded, has its two child pages fill
 * themselves through Popular, and defines small risk-level types that pair a description with
 * background and text colors.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.DashBoardTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardTabPage : TabbedPage
    {
        /// <summary>
        /// Four fixed risk levels ordered from low to high; Cortexto contrasts with Cor, white text
        /// on green and red, black on yellow and orange.
        /// </summary>
        risquinho r1 = new risquinho() {Cor = Color.Green, Cortexto = Color.White, Descricao = "Baixo", };
        risquinho r2 = new risquinho() { Cor = Color.Yellow, Cortexto = Color.Black, Descricao = "Moderado" };
        risquinho r3 = new risquinho() { Cor = Color.Orange, Cortexto = Color.Black, Descricao = "Medio alto" };
        risquinho r4 = new risquinho() { Cor = Color.Red, Cortexto = Color.White, Descricao = "Alto" };

        public DashBoardTabPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the page's XAML is loaded before the child pages
            // are populated.
            ConfigInicial();
        }

        /// <summary>
        /// Holds two risk levels together with one integer value, whereas NovoRisquinho holds a
        /// single level with its value.
        /// </summary>
        public class RisquinhoAlteracao
        {
            public risquinho Risco1 { get; set; }

            public risquinho Risco2 { get; set; }

            public int Valor { get; set; }
        }

        public class NovoRisquinho
        {
            public risquinho Risco { get; set; }

            public int Valor { get; set; }
        }


        public class risquinho
        {
            public string Descricao { get; set; }

            public Color Cor { get; set; }

            public Color Cortexto { get; set; }
        }

        void ConfigInicial()
        {
            NovosRiscosPage.Popular();
            RiscoAltPage.Popular();
        }
    }
}
