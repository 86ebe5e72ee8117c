/*
 * Drives a drill-down list of units in which each selection replaces the list's contents and
 * appends a tappable breadcrumb label to stNavegacao. AlterarListaUnidade chooses the list from
 * the selected unit's Tipo. With no selection it loads level-1 units from the repository. Tipo 1
 * and Tipo 10 get fixed in-memory lists, Tipo 11 pushes PredictionRootPage, and any other Tipo
 * lists the unit's children. Tapping a breadcrumb reselects its unit, rebuilds the list and trims
 * the later breadcrumbs, and a sync-finished handler refreshes the list on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionPage : ContentPage
    {
        /// <summary>
        /// Current node of the drill-down, where null means the top level; every branch of
        /// AlterarListaUnidade reads it.
        /// </summary>
        Unidade UnidadeSelecionada { get; set; }

        /// <summary>
        /// Kept so the back button can open the host's menu pane.
        /// </summary>
        MasterDetailPage MDPage { get; set; }

        
        public PredictionPage(MasterDetailPage Master)
        {
            InitializeComponent();
            MDPage = Master;
            AlterarListaUnidade();
        }

        void BTNBack_CLick(object sender, EventArgs e)
        {
            MDPage.IsPresented = true;
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so this page is never popped that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        void Lista_ItemSelecionado(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection or a non-Unidade item leaves this null, which resets the list to
            // level-1 units.
            Unidade Unidade = e.SelectedItem as Unidade;
            UnidadeSelecionada = Unidade;
            AlterarListaUnidade();
        }

        void Handle_OnError()
        {
        }

        void Handle_StartSyncEvent()
        {
        }

        void Handle_SyncFininshed()
        {
            // The work is marshalled onto the main thread because it replaces lstMenu's
            // ItemsSource. Tipo 1, 10 and 11 are skipped because their lists don't come from the
            // repository.
            System.Threading.Tasks.Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   if (UnidadeSelecionada == null)
                   {
                       AlterarListaUnidade();
                   }
                   else if (UnidadeSelecionada.Tipo != 1 && UnidadeSelecionada.Tipo != 10 && UnidadeSelecionada.Tipo != 11)
                   {
                       lstMenu.ItemsSource = null;
                       lstMenu.ItemsSource = UnidadeRepository.RetornarPorSuperior(UnidadeSelecionada.OID);
                   }
               });
            });
        }
        void Handle_TapBotaoInfo()
        {
            var page = new LogErrosSyncPage();
            Navigation.PushAsync(page);
        }

        public void AlterarListaUnidade()
        {
            if (UnidadeSelecionada == null)
            {
                List<Unidade> List = UnidadeRepository.RetornarUnidadeNivel(1);
                lstMenu.ItemsSource = null;
                lstMenu.ItemsSource = List;
            }
            else if (UnidadeSelecionada.Tipo == 1)
            {

                // Ten placeholder entries of Tipo 10, none given an OID, so selecting one leads
                // only to the fixed Tipo 10 list below.
                var List = new List<Unidade> { new Unidade { Descricao = "Atividade1", Tipo=10 }, new Unidade { Descricao = "Atividade2", Tipo = 10 }, new Unidade { Descricao = "Atividade3", Tipo = 10 },
                            new Unidade { Descricao = "Atividade4", Tipo = 10 }, new Unidade { Descricao = "Atividade5", Tipo = 10 }, new Unidade { Descricao = "Atividade6", Tipo = 10 },
                            new Unidade { Descricao = "Atividade7", Tipo = 10 }, new Unidade { Descricao = "Atividade8", Tipo = 10 }, new Unidade { Descricao = "Atividade9", Tipo = 10 },
                            new Unidade { Descricao = "Atividade10", Tipo = 10 }};
                lstMenu.ItemsSource = null;
                lstMenu.ItemsSource = List;

                AdicionarHierarquia();
            }
            else if (UnidadeSelecionada.Tipo == 10)
            {
                
                // Eight fixed entries of Tipo 11; selecting one opens PredictionRootPage instead
                // of listing further.
                var List = new List<Unidade> { new Unidade { Descricao = "Movimento1", Tipo=11 }, new Unidade { Descricao = "Movimento2", Tipo = 11 }, new Unidade { Descricao = "Movimento3", Tipo = 11 },
                            new Unidade { Descricao = "Movimento4", Tipo = 11 }, new Unidade { Descricao = "Movimento5", Tipo = 11 }, new Unidade { Descricao = "Movimento6", Tipo = 11 },
                            new Unidade { Descricao = "Movimento7", Tipo = 11 }, new Unidade { Descricao = "Movimento8", Tipo = 11 }};
                lstMenu.ItemsSource = null;
                lstMenu.ItemsSource = List;

                AdicionarHierarquia();
            }
            else if (UnidadeSelecionada.Tipo == 11)
            {
                // No breadcrumb is added here, so the trail stays at the parent level while the
                // pushed page is shown.
                Navigation.PushAsync(new PredictionRootPage(UnidadeSelecionada)); 
            }
            else
            {
                // Any other Tipo lists the unit's children, looked up by its OID.
                ScrollViewControles.IsVisible = true;
                List<Unidade> List = UnidadeRepository.RetornarPorSuperior(UnidadeSelecionada.OID);
                lstMenu.ItemsSource = null;
                lstMenu.ItemsSource = List;

                AdicionarHierarquia();
            }
        }

        /// <summary>
        /// Requires UnidadeSelecionada to be non-null; it is called only from the non-null branches
        /// of AlterarListaUnidade.
        /// </summary>
        public void AdicionarHierarquia()
        {

            // IndiceNavegacao records the label's position at insertion, so the third breadcrumb
            // gets 2. Nivel 1 units start the trail and get no " > " prefix.
            CalleRoLabel lbl = new CalleRoLabel
            {
                Text = UnidadeSelecionada.Nivel == 1 ? UnidadeSelecionada.Descricao : " > " + UnidadeSelecionada.Descricao,
                Tag = UnidadeSelecionada,
                IndiceNavegacao = stNavegacao.Children.Count
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Hierarquia_Tap;
            lbl.GestureRecognizers.Add(tapGestureRecognizer);

            stNavegacao.Children.Add(lbl);
            ScrollViewControles.ScrollToAsync(lbl, ScrollToPosition.End, true);
        }

        void Hierarquia_Tap(object sender, EventArgs e)
        {
            // Hierarquia_Tap is attached only by AdicionarHierarquia, so the sender is always a
            // CalleRoLabel.
            CalleRoLabel Label = sender as CalleRoLabel;
            Unidade Unidade = (Unidade)Label.Tag;
            UnidadeSelecionada = Unidade;
            AlterarListaUnidade();
            // This must run after AlterarListaUnidade, which appends a new label for the tapped
            // unit. For example, with a trail of 0,1,2 and a tap on 1, label 3 is added, then
            // labels 2 and 3 are removed, leaving 0,1.
            ExcluirUnidadesNavegacao(Label.IndiceNavegacao);
        }

        public void ExcluirUnidadesNavegacao(int IndiceUnidadeClicada)
        {
            if (stNavegacao.Children.Count > 0)
            {
                // ToList snapshots the matches so Children isn't modified while it is being
                // enumerated. The cast assumes every child is a CalleRoLabel.
                foreach (var ctr in stNavegacao.Children.Where(x => ((CalleRoLabel)x).IndiceNavegacao > IndiceUnidadeClicada).ToList())
                {
                    stNavegacao.Children.Remove(ctr);
                }
            }
        }

    }
}
