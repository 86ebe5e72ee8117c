/*
 * Builds a list of changes between risk levels, each pairing a starting level, an ending level and
 * a number. Four fixed levels, ranked from green (low) to red (high), are reused across entries.
 * Popular fills Riscos with eight entries holding random values, and the Riscos setter raises the
 * change notification that XAML bindings react to. Riscos stays null until Popular runs or a
 * caller assigns it.
 */
#region

using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace CalleRo.PCL.Pages.DashBoardTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiscosAlteradosPage
    {
        public RiscosAlteradosPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing store for Riscos; null until the first assignment.
        /// </summary>
        private List<DashBoardTabPage.RisquinhoAlteracao> Risco_;

        public List<DashBoardTabPage.RisquinhoAlteracao> Riscos
        {
            get { return Risco_; }
            set
            {
                Risco_ = value;
                // The string must match the property name so bindings on Riscos refresh.
                OnPropertyChanged("Riscos");
            }
        }

        /// <summary>
        /// Each level pairs a background colour with a contrasting text colour and a label; r1 to
        /// r4 run from lowest to highest risk.
        /// </summary>
        private readonly DashBoardTabPage.risquinho r1 = new DashBoardTabPage.risquinho
        {
            Cor = Color.Green,
            Cortexto = Color.White,
            Descricao = "Baixo"
        };

        private readonly DashBoardTabPage.risquinho r2 = new DashBoardTabPage.risquinho
        {
            Cor = Color.Yellow,
            Cortexto = Color.Black,
            Descricao = "Moderado"
        };

        private readonly DashBoardTabPage.risquinho r3 = new DashBoardTabPage.risquinho
        {
            Cor = Color.Orange,
            Cortexto = Color.Black,
            Descricao = "Medio alto"
        };

        private readonly DashBoardTabPage.risquinho r4 = new DashBoardTabPage.risquinho
        {
            Cor = Color.Red,
            Cortexto = Color.White,
            Descricao = "Alto"
        };


        public void Popular()
        {
            // The single change notification fires here, while the list is still empty; List<T>
            // reports none of the Adds that follow.
            Riscos = new List<DashBoardTabPage.RisquinhoAlteracao>();


            // A new Random each call gives a fresh set of values every time Popular runs.
            var rnd = new Random();

            // Next(0, 50) excludes its upper bound, so Valor ranges from 0 through 49.
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r1,
                Risco2 = r2,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r1,
                Risco2 = r2,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r1,
                Risco2 = r2,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r2,
                Risco2 = r3,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r2,
                Risco2 = r4,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r3,
                Risco2 = r4,
                Valor = rnd.Next(0, 50)
            });
            // From here the pairs run downward (r4 to r3, r4 to r1), so the list holds drops as
            // well as rises.
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r4,
                Risco2 = r3,
                Valor = rnd.Next(0, 50)
            });
            Riscos.Add(new DashBoardTabPage.RisquinhoAlteracao
            {
                Risco1 = r4,
                Risco2 = r1,
                Valor = rnd.Next(0, 50)
            });
        }
    }
}
