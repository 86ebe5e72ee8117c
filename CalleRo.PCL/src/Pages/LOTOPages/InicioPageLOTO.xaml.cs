/*
 * Drives a hierarchical browser of units: a list shows the children of the current unit, and a row
 * of breadcrumb labels in stNavegacao records the path taken from the top level. Tapping a list
 * item of Tipo 0 descends into it, while other items with machine children open the machine page
 * for that process. The slower work runs inside Task.Run, and the view changes made from those
 * tasks are posted back with Device.BeginInvokeOnMainThread, with LoadingGrid shown until a posted
 * step hides it. UnidadeAtual and the breadcrumb row together decide what ReloadLista, a crumb tap
 * and the back button show.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.LOTOPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InicioPageLOTO : ContentPage
    {
        private ObservableCollection<Unidade> ListaUnidades_;
        /// <summary>
        /// Replacing the collection raises a change notification for ListaUnidades; AtualizarLista
        /// always swaps in a new collection rather than editing the existing one.
        /// </summary>
        public ObservableCollection<Unidade> ListaUnidades
        {
            get { return ListaUnidades_; }
            set { ListaUnidades_ = value; OnPropertyChanged("ListaUnidades"); }
        }
        /// <summary>
        /// Caches one breadcrumb label per navigation text so that returning to a unit reuses its
        /// label; two units with the same TextoNavegacao therefore share one label and the unit
        /// stored in it.
        /// </summary>
        private Dictionary<string, CalleRoLabel> MapaNavegacao;
        /// <summary>
        /// The last unit entered through ItemClicado; once breadcrumbs exist, ReloadLista uses it
        /// to rebuild the child list.
        /// </summary>
        public Unidade UnidadeAtual { get; set; }
        public MasterDetailPage MDPage { get; set; }

        public InicioPageLOTO(MasterDetailPage mdpage)
        {
            // InitializeComponent must run first because ReloadLista reads stNavegacao; with no
            // crumbs yet, the first load shows the level-1 units.
            InitializeComponent();
            MDPage = mdpage;
            ConfigInicial();
            ReloadLista();
        }

        private void ConfigInicial()
        {
            MapaNavegacao = new Dictionary<string, CalleRoLabel>();
        }

        /// <summary>
        /// Recarrega as maquinas/paineis organizados de forma hierarquica
        /// </summary>
        public void ReloadLista()
        {
            // Refreshes the shared caches in UnidadeAuxiliar and LOTOSAuxiliar, which the rest of
            // the page filters in memory.
            UnidadeAuxiliar.TodasUnidades = UnidadeRepository.Get();
            LOTOSAuxiliar.TodasMaquinasLOTO = LOTOMaquinaRepository.GetAll();
            LOTOSAuxiliar.TodosLotos = LOTORepository.GetAll();
            LOTOSAuxiliar.TodasEnergiasLOTO = LOTOEnergiaRepository.GetAll();
            // No breadcrumbs means the user is at the top, so level-1 units are listed; otherwise
            // the children of UnidadeAtual are shown, and without a current unit the list is left
            // unchanged.
            if (stNavegacao.Children.Count == 0)
            {
                var UnidadesAtuais = UnidadeAuxiliar.TodasUnidades.Where(x => x.Nivel == 1).ToList();
                AtualizarLista(UnidadesAtuais);
            }
            else
            {
                if (UnidadeAtual != null)
                {
                    var UnidadesAtuais = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == UnidadeAtual.OID).ToList();
                    AtualizarLista(UnidadesAtuais);
                }
            }
        }
        /// <summary>
        /// Atualiza a lista que contem as unidades que estão acessiveis e que devem aparecer na view
        /// </summary>
        public void AtualizarLista(List<Unidade> UnidadesAtuais)
        {
            ListaUnidades = new ObservableCollection<Unidade>(UnidadesAtuais);
        }
        /// <summary>
        /// Retorna um novo label para a navegracao de acordo com a Unidade
        /// </summary>
        private CalleRoLabel GetNewLabel(Unidade e)
        {
            CalleRoLabel l = new CalleRoLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = e.TextoNavegacao,
                FontFamily = "Arial",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                EstuturaEmpresa = e
            };
            TapGestureRecognizer t = new TapGestureRecognizer();
            // Tapping a crumb re-enters its unit off the UI thread; UnidadeClicada then trims the
            // trail back to this label and hides LoadingGrid.
            t.Tapped += (s, ee) =>
            {
                LoadingGrid.IsVisible = true;
                Task.Run(() =>
                {
                    ItemClicado(e);
                });
            };
            l.GestureRecognizers.Add(t);
            return l;
        }
        /// <summary>
        /// Evento do click lista que representa onde a unidade pode ser maquina ou painel
        /// </summary>
        void lstMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Unidade unidadeClicada = (Unidade)e.Item;
            // Only units of Tipo 0 or with a nonzero ContagemFilhosMaquina respond; any other tap
            // does nothing.
            if (unidadeClicada.Tipo == 0 || unidadeClicada.ContagemFilhosMaquina != 0)
            {
                LoadingGrid.IsVisible = true;
                Task.Run(() =>
                 {
                     try
                     {
                         if (unidadeClicada == null)
                             return;
                         // Tipo 0 descends one level in the hierarchy; anything else that gets
                         // here has machine children and opens the machine page.
                         if (unidadeClicada.Tipo == 0)
                         {
                             ItemClicado(unidadeClicada);
                             Device.BeginInvokeOnMainThread(() =>
                             {
                                 LoadingGrid.IsVisible = false;
                             });
                         }
                         else
                         {
                             ProcessoClicado(unidadeClicada);
                         }
                     }
                     catch (Exception ex)
                     {
                         // Failures from either path are shown in an alert, and LoadingGrid is
                         // hidden so the page is usable again.
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro:" + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                             LoadingGrid.IsVisible = false;
                         });
                     }
                 });
            }
        }
        /// <summary>
        /// Ao clicar na unidade a mesma será marcada como unidade atual e o metodo de unidade clicada será chamado
        /// </summary>
        private void ItemClicado(Unidade obj)
        {
            // UnidadeAtual is set before the trail update, so a later ReloadLista lists this
            // unit's children.
            UnidadeAtual = obj;
            UnidadeClicada(obj);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!ScrollViewNavegacao.IsVisible)
                {
                    ScrollViewNavegacao.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Trata quando um item da lista é clicado
        /// </summary>
        private void UnidadeClicada(Unidade unidade)
        {
            CalleRoLabel labelExistente = new CalleRoLabel { TextColor = Color.Black };
            // TryGetValue overwrites labelExistente with the cached label, or with null on a miss,
            // which the else branch then fills.
            if (MapaNavegacao.TryGetValue(unidade.TextoNavegacao, out labelExistente))
            {
                // IndexOf returns -1 when the cached label is no longer in the trail, which gives
                // 0 and sends the label to the end; otherwise the value is the number of crumbs to
                // keep. Example: with the trail [A,B,C], tapping B gives 2, so C is removed.
                var indexMenuSelecionado = stNavegacao.Children.IndexOf(labelExistente) + 1;
                // The first crumb resets the trail to just that label; the trimming step queued
                // after it then finds nothing past index 1 to remove.
                if (indexMenuSelecionado == 1)
                {
                    var UnidadesAtual = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == unidade.OID).ToList();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AtualizarLista(UnidadesAtual);
                        stNavegacao.Children.Clear();
                        stNavegacao.Children.Add(labelExistente);
                    });
                }
                if (indexMenuSelecionado > 0)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        for (int i = stNavegacao.Children.Count - 1; i >= indexMenuSelecionado; i--)
                        {
                            stNavegacao.Children.RemoveAt(i);
                        }
                    });
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stNavegacao.Children.Add(labelExistente);
                    });
                }
            }
            else
            {
                // A unit not seen before gets a new label, which is appended to the trail and
                // registered in MapaNavegacao on the UI thread.
                var label = GetNewLabel(unidade);
                labelExistente = label;
                Device.BeginInvokeOnMainThread(() =>
                {
                    stNavegacao.Children.Add(label);
                    MapaNavegacao.Add(unidade.TextoNavegacao, label);
                });
            }
            // In every branch the list ends up showing the unit's children, the trail scrolls to
            // the unit's label and LoadingGrid is hidden.
            var UnidadesAtuais = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == unidade.OID).ToList();
            Device.BeginInvokeOnMainThread(() =>
            {
                AtualizarLista(UnidadesAtuais);
                ScrollViewNavegacao.ScrollToAsync(labelExistente, ScrollToPosition.End, true);
                LoadingGrid.IsVisible = false;
            });
            
        }
        /// <summary>
        /// Trata quando um item da lista que levará ao lista de  maquinas já é clicado
        /// </summary>
        private void ProcessoClicado(Unidade unidade)
        {
            string labelText = "";
            // Concatenates the crumbs still in the trail, in order, before adding the process
            // description; each crumb's text (TextoNavegacao) already ends in " > ".
            foreach (var l in stNavegacao.Children.OfType<CalleRoLabel>())
            {
                labelText += l.Text;
            }
            // ProcessoAtual and HierarquiaLotoAtual are set before the machine result is built
            // here in the background; only the page push and the loading reset run on the UI
            // thread.
            LOTOSAuxiliar.HierarquiaLotoAtual = labelText + unidade.Descricao;
            LOTOSAuxiliar.ProcessoAtual = unidade;
            var ResultadoMaquinaLoto = LOTOSAuxiliar.RetornarResultadoMaquinaLotos(unidade.OID);
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new MaquinasPage(ResultadoMaquinaLoto));
                LoadingGrid.IsVisible = false;
            });
        }
        /// <summary>
        /// Click em informações no sincronizador
        /// </summary>
        private void Handle_TapBotaoInfo()
        {
            // Opens the sync error log page on the navigation stack.
            LogErrosSyncPage lp = new LogErrosSyncPage();
            Navigation.PushAsync(lp);
        }
        /// <summary>
        /// Sincronização Concluida
        /// </summary>
        private void Handle_SyncFininshed()
        {
            // Refreshes the LOTO data and clears App.Sincronizando on the UI thread before any
            // other check.
            Device.BeginInvokeOnMainThread(() =>
            {
                LOTOSAuxiliar.AtualizarDados();
                App.Sincronizando = false;
                // A server under maintenance or changed screen permissions only shows a popup and
                // returns, which leaves lvUnidades as it was and skips ReloadLista; only a clean
                // finish re-enables the list and reloads it.
                if (App.ServidorEmManutencao)
                {
                    PopUpInfo.MostrarMsgServidorManutencao();
                    return;
                }
                if (App.PermissoesTelasAlteradas.Count > 0)
                {
                    PopUpInfo.MostrarMsgPermissoesAlteradas();
                    return;
                }
                else
                    lvUnidades.IsEnabled = true;
                ReloadLista();
            });
        }
        /// <summary>
        /// Inicio da Sincronização
        /// </summary>
        private void Handle_StartSyncEvent()
        {
        }
        /// <summary>
        /// Eventos de error na sincronização
        /// </summary>
        private void Handle_OnError()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // With a single crumb and the trail visible, back returns to the top: the level-1
                // units are listed and the trail is hidden and cleared.
                if (stNavegacao.Children.Count() == 1 && ScrollViewNavegacao.IsVisible)
                {
                    var UnidadesAtuais = UnidadeAuxiliar.TodasUnidades.Where(x => x.Nivel == 1).ToList();
                    AtualizarLista(UnidadesAtuais);
                    ScrollViewNavegacao.IsVisible = false;
                    stNavegacao.Children.Clear();
                }
                else if (stNavegacao.Children.Count() > 1)
                {
                    // With more than one crumb, back re-enters the unit of the second-to-last
                    // crumb, and UnidadeClicada then drops the last crumb. Example: the trail
                    // [A,B,C] goes to B and leaves [A,B].
                    Unidade UnidadePassada = (stNavegacao.Children[stNavegacao.Children.Count - 2] as CalleRoLabel).EstuturaEmpresa;
                    if (UnidadePassada != null)
                    {
                        LoadingGrid.IsVisible = true;
                        Task.Run(() =>
                        {
                            ItemClicado(UnidadePassada);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this handler's name instead of being shown to the
                // user.
                LogAuxiliar.InserirErro(ex, "InicioLOTOPage(OnBackButtonPressed)");
            }
            // Returning true consumes every back press, so this handler never lets the system pop
            // the page; with no crumbs, the press does nothing.
            return true;
        }
        private void imgMenu_Clicked(object sender, EventArgs e)
        {
            // Opens the master pane of the MasterDetailPage passed to the constructor.
            MDPage.IsPresented = true;
        }
    }
   
}
