/*
 * Shows the child units of a selected unit as a list of tasks, each paired with its WCM task
 * record and sorted by display sequence, and lets the user open an evaluation, create a task or
 * reorder the list. The constructor stores the caller's unit and child list, applies permissions
 * and calls PopularTela, which matches WCM records on a background thread and then assigns Tarefas
 * on the main thread. Confirming a reorder numbers the tasks 1..n by position. It then sends them
 * through SyncService, whose finish or error event ends the sync, or saves them locally for a
 * later upload. Child pages report saves back through events that rebuild the list, and
 * ClickSalvar passes evaluation saves on to whoever created this page.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using Callero.Service;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcessoWCM : ContentPage
    {
        public Unidade Unidade { get; set; }
        List<Unidade> Tarefas_;
        /// <summary>
        /// Holds the caller's own list reference, so the TarefaWCM assignments in PopularTela and
        /// the Add in TarefaPage_EventoBotaoSalvar are also visible to the caller.
        /// </summary>
        public List<Unidade> UniFilhas { get; set; }

        public List<Unidade> Tarefas
        {
            get { return Tarefas_; }
            // The setter stores a new list sorted by SequenciaExibicao, then by Descricao, and
            // raises the change. Assigning a copy of Tarefas (as the cancel and sync handlers do)
            // therefore re-sorts and rebinds the view. A null value throws inside OrderBy.
            set { Tarefas_ = value.OrderBy(x => x.SequenciaExibicao).ThenBy(x => x.Descricao).ToList(); OnPropertyChanged("Tarefas"); }
        }

        bool ModoReordenacao_;
        public bool ModoReordenacao
        {
            get
            {
                return ModoReordenacao_;
            }
            set
            {
                var PermissoesTarefa = App.UsuarioLogado.Permissoes;
                ModoReordenacao_ = value;
                // Entering reorder mode enables dragging by the indicator and hides the list.
                // BtnReordenar_Clicked shows it again after a short delay so it renders with the
                // new drag mode.
                LVTarefa.DragStartMode = value ? DragStartMode.OnDragIndicator : DragStartMode.None;
                LVTarefa.IsVisible = !value;
                BtnNovo.IsVisible = !value;
                OnPropertyChanged("ModoReordenacao");
            }
        }

        bool Sincronizando_;
        public bool Sincronizando
        {
            get
            {
                return Sincronizando_;
            }
            set
            {
                Sincronizando_ = value;
                // Drives only the syncing popup; no property change is raised.
                MostrarPopUp(value);
            }
        }

        public event SalvarClicado ClickSalvar;

        public ProcessoWCM(string Hierarquia, Unidade UnidadeSelecionada, List<Unidade> ListaUnidade)
        {
            InitializeComponent();
            Unidade = UnidadeSelecionada;
            UniFilhas = ListaUnidade;
            TXTHierarquia.Text = Hierarquia;
            ConfigInicial();
        }

        private void ConfigInicial()
        {
            // Sets how often the list auto-scrolls while an item is dragged near its edge, here
            // every 0.05 seconds.
            LVTarefa.AutoScroller.Interval = TimeSpan.FromSeconds(0.05);
            NavigationPage.SetBackButtonTitle(this, "");
            Page.SetUseSafeArea(On<iOS>(), true);
            VerificarPemissoes();
            PopularTela(Unidade);
        }

        private void VerificarPemissoes()
        {
            // Both buttons are hidden only when a "UNIDADE" permission exists and grants neither
            // Criar nor Editar. If there is no such entry, they stay visible.
            Permissao Permissao = App.UsuarioLogado.Permissoes.Where(x => x.Tela == "UNIDADE").FirstOrDefault();
            if (Permissao != null && !Permissao.Criar && !Permissao.Editar)
            {
                btnReordenar.IsVisible = false;
                BtnNovo.IsVisible = false;
            }
        }

        /// <summary>
        /// Builds the list from UniFilhas rather than from the argument, so callers must add new
        /// units to UniFilhas first, as TarefaPage_EventoBotaoSalvar does.
        /// </summary>
        public void PopularTela(Unidade UnidadeSelecionada)
        {
            try
            {
                // The outer catch only sees failures to start the task. Errors inside it are
                // caught there and shown through the main thread.
                Task.Run(() =>
                {
                    try
                    {
                        UniFilhas.ForEach(X =>
                        {
                            // A record matches on the unit's server OID as text or on its
                            // MobileID, skipping "" and "0". For example, an unsynced unit with
                            // OID 0 would otherwise match any record whose Tarefa is "0".
                            TarefaWCM TarefaWcm = TarefaWCMAuxiliar.TodasTarefasWCM.Where(Y => (Y.Tarefa == X.OID.ToString() || Y.Tarefa == X.MobileID) && Y.Tarefa != "" && Y.Tarefa != "0").FirstOrDefault();
                            // Units with no match get an empty TarefaWCM, so later code can read
                            // X.TarefaWCM without a null check.
                            X.TarefaWCM = TarefaWcm == null ? new TarefaWCM() : TarefaWcm;
                        });
                        // Tarefas raises a bound property change, so it is assigned on the main
                        // thread after the matching work is done.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Tarefas = SetarSequenciaLista(UniFilhas);
                            }
                            catch (Exception Erro)
                            {
                                MostrarMensagem(Erro.Message);
                            }
                        });
                    }
                    catch (Exception Erro)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MostrarMensagem(Erro.Message);
                        });
                    }
                });
            }
            catch (Exception Erro)
            {
                MostrarMensagem(Erro.Message);
            }
        }

        public void MostrarMensagem(string Mensagem)
        {
            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
        }

        void Pagina_SalvarClicado(Unidade unidade)
        {
            PopularTela(unidade);
            ClickSalvar?.Invoke();
        }

        async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            // Back while reordering only leaves reorder mode and stays on the page.
            if (ModoReordenacao)
            {
                ModoReordenacao = false;
                return;
            }
            // Shows the loading overlay and waits 200 ms so it renders before the pop.
            // OnDisappearing hides it again.
            loadingGrid.IsVisible = true;
            await Task.Delay(200);
            await Navigation.PopAsync();
        }
        async void LVTarefa_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Only data records open an evaluation; other item types such as headers are ignored.
            if (e.ItemType != ItemType.Record)
            {
                return;
            }

            loadingGrid.IsVisible = true;
            AvaliacaoWCM AvaliacaoWcmPage = null;

            // The evaluation page is built off the main thread. Its save event is wired on the
            // main thread so Pagina_SalvarClicado can rebuild this list.
            await Task.Run(() =>
            {
                Unidade Item = ((Unidade)e.ItemData);
                AvaliacaoWcmPage = new AvaliacaoWCM(Item, TXTHierarquia.Text, Unidade);

                Device.BeginInvokeOnMainThread(() =>
                {
                    AvaliacaoWcmPage.SalvarClicado += Pagina_SalvarClicado;
                });
            });
            await Navigation.PushAsync(AvaliacaoWcmPage);
        }

        /// <summary>
        /// Gives units that still have sequence 0 numbers after the current maximum. For example,
        /// sequences 3, 0, 5, 0 become 3, 6, 5, 7. The Count check keeps Max from running on an
        /// empty list. Items are changed in place and returned in a new list.
        /// </summary>
        List<Unidade> SetarSequenciaLista(List<Unidade> Procs)
        {
            List<Unidade> Unidades = Procs.Where(x => x.SequenciaExibicao == 0).ToList();
            if (Unidades.Count > 0)
            {
                int Sequencia = Procs.Select(x => x.SequenciaExibicao).ToList().Max() + 1;
                foreach (Unidade U in Unidades)
                {
                    U.SequenciaExibicao = Sequencia; Sequencia++;
                }
            }
            return new List<Unidade>(Procs);
        }

        async void BtnReordenar_Clicked(object sender, EventArgs e)
        {
            // With nothing listed there is nothing to reorder, so the mode is not entered.
            if (Tarefas == null || Tarefas.Count == 0)
            {
                return;
            }
            BtnNovo.IsVisible = false;
            LVTarefa.IsVisible = false;
            // The short delays let the list view re-render between hiding, the drag-mode change
            // and showing again.
            await Task.Delay(20);
            ModoReordenacao = true;
            await Task.Delay(20);
            LVTarefa.IsVisible = true;
        }

        async void BtnCancelarReordenacao_Clicked(object sender, EventArgs e)
        {
            LVTarefa.IsVisible = false;
            await Task.Delay(20);
            ModoReordenacao = false;
            // Re-sorting by SequenciaExibicao, which only the confirm and sync paths rewrite, puts
            // the view back in its stored order after any dragging.
            Tarefas = new List<Unidade>(Tarefas);
            await Task.Delay(20);
            LVTarefa.IsVisible = true;
            BtnNovo.IsVisible = true;
        }

        void BtnConfirmarReordenacao_Clicked(object sender, EventArgs e)
        {
            try
            {
                LVTarefa.IsVisible = false;
                foreach (var unidade in Tarefas)
                {
                    // The 1-based position after dragging becomes the sequence, so the third item
                    // gets 3.
                    unidade.SequenciaExibicao = Tarefas.IndexOf(unidade) + 1;
                }
                // Online the order is sent at once; offline it is stored and queued for a later
                // upload.
                if (App.Internet)
                {
                    SincronizarComInternet();
                }
                else
                {
                    SincronizarSemInternet();
                }
            }
            catch (Exception erro)
            {
                MostrarMensagem(erro.Message);
            }
        }

        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                // The old popup is cleared first so a repeated show does not stack frames.
                stackPopUpFrame.Children.Clear();
                var Texts = LangHelperPCL.GetText("lblSyncing").Replace(".", "");
                string[] Paths = { "uploadcloud.png", "downloadcloud.png" };
                CalleRoPopUpFrame Pop = new CalleRoPopUpFrame(Texts, Paths, true)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Pop.AnimarPopUp();
                stackPopUpFrame.Children.Add(Pop);
                stackPopUpFrame.IsVisible = mostrar;
            }
            else
            {
                stackPopUpFrame.IsVisible = mostrar;
                stackPopUpFrame.Children.Clear();
            }
        }

        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button goes through the toolbar handler. Returning true stops the
            // default pop, which that handler does itself when it should.
            CalleRoToolbar_VoltarClicked(this, new EventArgs());
            return true;
        }

        void BtnNovaTarefa_Clicado(object sender, EventArgs e)
        {
            try
            {
                // The new task page receives the parent unit with the current hierarchy text.
                Unidade.Hierarquia = TXTHierarquia.Text;
                TarefaPage Tarefa = new TarefaPage(Unidade);
                Tarefa.EventoBotaoSalvar += TarefaPage_EventoBotaoSalvar;
                Navigation.PushAsync(Tarefa);
            }
            catch (Exception Erro)
            {
                MostrarMensagem(Erro.Message);
            }
        }
        void TarefaPage_EventoBotaoSalvar(object sender, EventArgs e)
        {
            try
            {
                // The sender is the newly saved unit. It goes into the global list and into
                // UniFilhas before the rebuild, where its sequence of 0 places it after the
                // current maximum.
                UnidadeAuxiliar.TodasUnidades.Add((Unidade)sender);
                UniFilhas.Add((Unidade)sender);
                PopularTela(Unidade);
            }
            catch (Exception Erro)
            {
                MostrarMensagem(Erro.Message);
            }
        }

        async void SincronizarComInternet()
        {
            // The list spinner is hidden and the popup shown until SS_SyncIndividualFinish or
            // SS_SyncIndividualErro resets them.
            actLv.IsVisible = false;
            Sincronizando = true;
            await Task.Run(() =>
            {
                var services = new SyncService();
                services.SyncIndividualFinish += SS_SyncIndividualFinish;
                services.SyncIndividualErro += SS_SyncIndividualErro;
                List<UnidadeSequencia> Sequencias = new List<UnidadeSequencia>();
                foreach (var unidade in Tarefas)
                {
                    // Units not yet on the server (OID 0) are identified by MobileID; the others
                    // by their OID as text.
                    Sequencias.Add(new UnidadeSequencia() { OID = unidade.OID == 0 ? unidade.MobileID : unidade.OID.ToString(), Tipo = "1", Sequencia = unidade.SequenciaExibicao });
                }
                services.SincronismoIndividualUnidadeSequencia(Sequencias);
            });
        }

        void SincronizarSemInternet()
        {
            List<UnidadeSequencia> Sequencias = new List<UnidadeSequencia>();
            foreach (var unidade in Tarefas)
            {
                // Enviado false marks each sequence as still pending upload, while the unit's own
                // sequence is updated locally right away.
                Sequencias.Add(new UnidadeSequencia() { OID = unidade.OID == 0 ? unidade.MobileID : unidade.OID.ToString(), Tipo = "1", Sequencia = unidade.SequenciaExibicao, Enviado = false });
                UnidadeRepository.AlterarSequenciaUpdate(unidade);
            }
            UnidadeSequenciaRepository.InserirOuAlterar(Sequencias);
            // The offline path leaves reorder mode here. The online path does so only in the sync
            // result handlers.
            ModoReordenacao = false;
        }

        void SS_SyncIndividualFinish(object Obj)
        {
            UnidadeSequencia UnidadeErro;
            try
            {
                if (Obj is List<UnidadeSequencia> LUpdateSequencia)
                {
                    foreach (UnidadeSequencia Seq in LUpdateSequencia)
                    {
                        // FirstOrDefault returns null when the server answers with an OID not in
                        // Tarefas, and the assignment then throws into the catch below. This
                        // handler may run off the main thread, so the catch posts its UI changes
                        // to the main thread.
                        Tarefas.Where(x => x.OID.ToString() == Seq.OID || x.MobileID == Seq.OID).FirstOrDefault().SequenciaExibicao = Seq.Sequencia;
                    }
                    // The whole list is saved locally after the server's sequences are applied.
                    UnidadeRepository.InserirOuAlterar(new List<Unidade>(Tarefas));
                    // A returned entry carrying "NOTSYNCED" triggers a warning that some tasks
                    // were not sequenced; other messages are not shown.
                    UnidadeErro = LUpdateSequencia.Where(x => !string.IsNullOrEmpty(x.Message)).FirstOrDefault();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The copy re-sorts the view using the sequences the server returned.
                        Tarefas = new List<Unidade>(Tarefas);
                        if (UnidadeErro != null && UnidadeErro.Message == "NOTSYNCED")
                        {
                            MostrarMensagem(LangHelperPCL.GetText("txtTarefasNaoSequenciadas"));
                        }
                        Sincronizando = false;
                        ModoReordenacao = false;
                        actLv.IsVisible = true;
                    });
                }
            }
            catch (Exception erro)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MostrarMensagem(erro.Message);
                    Sincronizando = false;
                    ModoReordenacao = false;
                    actLv.IsVisible = true;
                });
            }
        }

        void SS_SyncIndividualErro(string Mensagem, List<string> ErrosRetorno)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Sincronizando = false;
                        // Per-item errors go to App.ErrorMessage and are shown on the log page;
                        // otherwise the general message is shown. Reorder mode stays on here, so
                        // the user can confirm again.
                        if (ErrosRetorno.Count > 0)
                        {
                            App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                            Navigation.PushAsync(new LogErrosSyncPage());
                        }
                        else
                        {
                            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                        }
                    }
                    catch (Exception erro)
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    }
                });
            }
            catch (Exception erro)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }
    }
}
