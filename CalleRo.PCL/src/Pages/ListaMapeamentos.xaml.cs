using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.MapeamentoTab;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.PCL.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaMapeamentos : ContentPage, IMessage
    {
        /// <summary>
        /// Unit whose mappings are listed; it is the key for every load, the target of new
        /// mappings, and its OID is filled in by Page_OnSalvarClicado once the unit is found in the
        /// database.
        /// </summary>
        private Unidade UnidadeAtual;
        private List<LinhaGrid> Mapeamentos_;

        /// <summary>
        /// Raised after a detail page reports a save, passing on the parent unit id that page
        /// reported, so a subscriber can react once this list has started reloading.
        /// </summary>
        public event AtualizarDelegate OnAtualizar;
        public delegate void AtualizarDelegate(int OID);

        /// <summary>
        /// Full, unfiltered result of the last load, rebuilt on each load; search filters from it
        /// and an empty search restores it.
        /// </summary>
        public List<LinhaGrid> TodosMapeamentos;
        /// <summary>
        /// Result of the last non-empty search, computed on a worker thread before being assigned
        /// to Mapeamentos.
        /// </summary>
        public List<LinhaGrid> MapeamentosFiltrados;

        /// <summary>
        /// Access rights for screen ORLAPAAVALIACAO; null when the user has no entry, which hides
        /// the new button and the row actions and makes row taps do nothing.
        /// </summary>
        private Permissao Permissao { get; set; }
        /// <summary>
        /// Mapping chosen from the clone menu, kept between opening the task picker and the
        /// TarefaSelecionada message that completes the clone.
        /// </summary>
        private Mapeamento MapSelecionado { get; set; }
        /// <summary>
        /// Hierarchy text that is copied onto every loaded row.
        /// </summary>
        private string _hierarquia;

        /// <summary>
        /// Bound list of visible rows; it is a plain List, so the view refreshes only because the
        /// setter replaces the whole reference and raises the property change.
        /// </summary>
        public List<LinhaGrid> Mapeamentos
        {
            get
            {
                return Mapeamentos_;
            }
            set
            {
                Mapeamentos_ = value;
                OnPropertyChanged("Mapeamentos");
            }
        }

        /// <summary>
        /// Localised captions for the row actions, available for binding because the page is its
        /// own binding context.
        /// </summary>
        public string lblClonar { get { return LangHelperPCL.GetText("lblClonar"); } }
        public string lblExcluir { get { return LangHelperPCL.GetText("lblExcluir"); } }

        /// <summary>
        /// The hierarchy is stored before ConfigInicial starts the first load, because the
        /// background load reads _hierarquia to stamp each row.
        /// </summary>
        public ListaMapeamentos(Unidade unidadeSelecionada, string hierarquia)
        {
            try
            {
                InitializeComponent();

                UnidadeAtual = unidadeSelecionada;
                _hierarquia = hierarquia;

                ConfigInicial();

                // Read after ConfigInicial, so the first load may still be running; if the user
                // has no permission list the null-conditional chain yields null.
                Permissao = App.UsuarioLogado.Permissoes?
                    .Where(x => x.Tela == "ORLAPAAVALIACAO")
                    .FirstOrDefault();

                // With no entry or no create right the new button stays hidden; OnDisappearing and
                // the error paths reapply this same rule later.
                if (Permissao == null || !Permissao.Criar)
                {
                    BtnNovo.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamento: ListaMapeamentos(Unidade unidadeSelecionada, string hierarquia)");
                loadingGrid.IsVisible = false;
            }
        }

        private void ConfigInicial()
        {
            try
            {
                // Gives pages pushed on top of this one a back button without this page's title.
                NavigationPage.SetBackButtonTitle(this, "");

                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

                // Binding to the page itself lets the XAML reach Mapeamentos and the caption
                // properties directly.
                BindingContext = this;

                CarregarMapeamentos(UnidadeAtual);

                // The subscriber key is App.Mensageira rather than this page, so this Unsubscribe
                // drops any handler an earlier instance of this page registered and only the
                // newest instance handles TarefaSelecionada.
                MessagingCenter.Unsubscribe<Mensageira, string>(App.Mensageira, "TarefaSelecionada");

                MessagingCenter.Subscribe<Mensageira, string>(App.Mensageira, "TarefaSelecionada", (sender, oidTarefa) =>
                {
                    TarefaSelecionadaParaClonagem(oidTarefa);
                });
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamento: ConfigInicial()");
                loadingGrid.IsVisible = false;
            }
        }
        
        /// <summary>
        /// Opens the tapped row only when the user may navigate; otherwise the tap does nothing.
        /// The detail page is built on a worker thread, then wired and pushed on the main thread,
        /// and the loading overlay left on is cleared by OnDisappearing once the detail page covers
        /// this one.
        /// </summary>
        private void lstMapeamentos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item == null)
                    return;

                if (Permissao != null && Permissao.Navegar)
                {
                    BtnNovo.IsVisible = false;

                    loadingGrid.IsVisible = true;
                    Task.Run(() =>
                    {
                        try
                        {
                            var MapeamentoDetalhe = (LinhaGrid)e.Item;

                            var detalheMapeamentoPage = new DetalheMapeamentoPage(MapeamentoDetalhe);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Subscribing before the push means a save on the detail page
                                    // reloads this list and raises OnAtualizar.
                                    detalheMapeamentoPage.OnSalvarClicado += Page_OnSalvarClicado;

                                    NavigationPage.SetBackButtonTitle(detalheMapeamentoPage, "");

                                    Navigation.PushAsync(detalheMapeamentoPage);
                                }
                                catch (Exception ex)
                                {
                                    LogAuxiliar.InserirErro(ex, "ListaMapeamento: ListaMapeamentos_ItemSelected, terceiro try catch");
                                    loadingGrid.IsVisible = false;
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            LogAuxiliar.InserirErro(ex, "ListaMapeamento: ListaMapeamentos_ItemSelected, segundo try catch");
                            loadingGrid.IsVisible = false;
                            // Restores the new button under the same create-right rule used by the
                            // constructor.
                            BtnNovo.IsVisible = Permissao != null && Permissao.Criar;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamento: ListaMapeamentos_ItemSelected, primeiro try catch");
                loadingGrid.IsVisible = false;
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Opens an empty detail page for the current unit; the button is hidden and the overlay
        /// shown before the 200 ms wait, and both are restored on failure.
        /// </summary>
        private async void btnNovo_Clicado(object sender, EventArgs e)
        {
            BtnNovo.IsVisible = false;
            loadingGrid.IsVisible = true;
            await Task.Delay(200);

            try
            {
                DetalheMapeamentoPage paginaDetalhesMapeamento = new DetalheMapeamentoPage(UnidadeAtual);
                // Same save hook as for an existing row, so a new mapping shows up after its first
                // save.
                paginaDetalhesMapeamento.OnSalvarClicado += Page_OnSalvarClicado;

                await Navigation.PushAsync(paginaDetalhesMapeamento);
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                loadingGrid.IsVisible = false;
                BtnNovo.IsVisible = true;
            }
        }

        private void SeachBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // FiltrarTexto wraps its whole body in its own try, so its errors are handled
                // there rather than in this catch.
                FiltrarTexto(e.NewTextValue);
            }
            catch(Exception ex)
            { }
        }

        /// <summary>
        /// Returns at once: the repository query runs on a worker thread keyed by both the unit OID
        /// and MobileID, and the lists are swapped on the main thread. An exception thrown inside
        /// the task is not seen by this catch.
        /// </summary>
        public void CarregarMapeamentos(Unidade unidade) // Carregar a partir do banco os mapeamentos salvos na unidade selecionada anteriormente
        {
            try
            {
                Task.Run(() =>
                {
                    var maps = GridRepository.PopulaGrid(unidade.OID, unidade.MobileID);

                    // Every row gets the page hierarchy before it is shown.
                    maps.ForEach(a => a.Hierarquia = _hierarquia);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TodosMapeamentos = new List<LinhaGrid>(maps);
                        Mapeamentos = TodosMapeamentos;
                    });
                });

            }
            catch (Exception e)
            {
                this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Hides the list, replaces Mapeamentos with the rows whose searchable terms contain the
        /// trimmed lower-cased text, then shows the list again. Example: "  Poço " becomes "poço"
        /// and matches a row with terms "Bomba POÇO 2"; text of only spaces trims to empty and so
        /// matches every row, including rows with empty terms.
        /// </summary>
        public async void FiltrarTexto(string texto)
        {
            try
            {
                lvMapeamentos.IsVisible = false;
                // Null or empty text skips filtering and restores the full list after a 150 ms
                // wait.
                if (!string.IsNullOrEmpty(texto))
                {
                    await Task.Run(() =>
                    {
                        texto = string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(texto.Trim()) ? "" : texto.Trim().ToLower();
                        MapeamentosFiltrados = TodosMapeamentos.Where(a => (string.IsNullOrEmpty(a.TermosPesquisaveis) ? "" : a.TermosPesquisaveis.ToLower()).Contains(texto)).ToList();
                        Task.Delay(150);
                    });
                    // After the await this runs back on the calling thread, so the bound property
                    // changes there.
                    Mapeamentos = MapeamentosFiltrados;
                }                
                else
                {
                    await Task.Delay(150);                    
                    Mapeamentos = TodosMapeamentos;                    
                }
                lvMapeamentos.IsVisible = true;
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                // Clearing the text raises TextChanged again, which runs this method with empty
                // text and shows the full list.
                txtPesquisar.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs for each row cell as it is bound; it removes the clone action, found by ClassId
        /// "Clonar", without a create right and the delete action, found by ClassId "Deletar",
        /// without a delete right.
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                base.OnBindingContextChanged();

                if (base.BindingContext == null)
                    return;

                var celula = (ViewCell)sender;

                if (Permissao == null || !Permissao.Criar)
                {
                    var MenuClonar = celula.ContextActions
                    .Where(x => x.ClassId == "Clonar")
                    .FirstOrDefault();

                    celula.ContextActions.Remove(MenuClonar);
                }

                if (Permissao == null || !Permissao.Excluir)
                {
                    var MenuDeletar = celula.ContextActions
                    .Where(x => x.ClassId == "Deletar")
                    .FirstOrDefault();

                    celula.ContextActions.Remove(MenuDeletar);
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamento: OnBindingContextChanged");
            }
        }

        /// <summary>
        /// Called when a detail page reports a save. A unit still without an OID (0) is looked up
        /// by its MobileID with the type argument 1; if that lookup returns null the OID is kept as
        /// it was. The list then reloads with the updated unit and OnAtualizar passes UnidadePai
        /// on.
        /// </summary>
        private void Page_OnSalvarClicado(int UnidadePai)
        {
            try
            {
                Unidade unidadeBancoMobileId = null;

                if (UnidadeAtual.OID == 0)
                {
                    unidadeBancoMobileId = UnidadeRepository.RetornarUnidadePorMobileETipo(UnidadeAtual.MobileID, 1);
                }

                UnidadeAtual.OID = unidadeBancoMobileId != null ? unidadeBancoMobileId.OID : UnidadeAtual.OID;

                CarregarMapeamentos(UnidadeAtual);

                OnAtualizar?.Invoke(UnidadePai);
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamento: Page_OnSalvarClicado");
                loadingGrid.IsVisible = false;
            }
        }

        #region Menu Context
        public void menuDeletar_Clicked(object sender, EventArgs e)
        {
            // The menu item's CommandParameter carries the mapping id as text and is parsed to int
            // here.
            var ID = int.Parse(((MenuItem)sender).CommandParameter.ToString());

            MenuDeletar(ID);
        }

        /// <summary>
        /// Stores the mapping to clone and opens the task picker without animation; the clone
        /// continues in TarefaSelecionadaParaClonagem when the picker sends TarefaSelecionada.
        /// </summary>
        private async void menuClonar_Clicked(object sender, EventArgs e)
        {
            MapSelecionado = new Mapeamento();
            var Map = MapeamentoRepository.GetByMapeamentoId(int.Parse(((MenuItem)sender).CommandParameter.ToString()));
            MapSelecionado = Map;
            await Navigation.PushAsync(new PesquisarTarefaPage(), false); // abre tela para selecionar a tarefa destino
        }
        #endregion

        #region Clonar Mapeamento

        /// <summary>
        /// Completes the clone started from the context menu. Controls are read with the source's
        /// evaluation ids before the clearing step, because clearing gives the mapping a new
        /// evaluation MobileID. After confirmation the mapping, its controls re-linked to the new
        /// evaluation and the justification are inserted on a worker thread, then the list reloads.
        /// </summary>
        private async void TarefaSelecionadaParaClonagem(string OIDTarefa)
        {
            try
            {
                // seta a tarefa destino selecionada
                MapSelecionado.Unidade = OIDTarefa.ToString();

                // Pega os controles ligados a avaliação que será clonada
                List<MedidaControle> MedidasControle = MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(MapSelecionado.OIDAvaliacao, MapSelecionado.MobileID_Avaliacao);

                // guarda o oid original para salvar próxima justificativa de alteração
                int OidMapOriginal = MapSelecionado.OIDMapeamento;
                int MapeamentoIdOriginal = MapSelecionado.MapeamentoId;
                // The old MobileID has to be captured here because LimparMapeamentoParaClonagem
                // replaces it and the justification needs it.
                string MobileIDMapOriginal = MapSelecionado.MobileID_Mapeamento;
                // remove os OID/Mobile Id para poder inserir 
                LimparControlesParaClonagem(MedidasControle);
                // After this the mapping has zero ids and new MobileIDs for both the mapping and
                // its evaluation.
                LimparMapeamentoParaClonagem(MapSelecionado);

                // Cria a justificativa de alteração informando a clonagem do mapeamento
                var JustificativaClonagem = CriarJustificativaClonagem(OidMapOriginal, MobileIDMapOriginal, MapSelecionado.MobileID_Mapeamento);

                // The clone is confirmed only after the selected mapping, its controls and the
                // justification have already been altered in memory; saying no fetches
                // MapSelecionado again so a later clone starts from the stored record.
                var respostaClonagem = await DisplayAlert(
                    LangHelperPCL.GetText("TituloAlerta"),
                    LangHelperPCL.GetText("MensagemClonagemConfirmaca"),
                    LangHelperPCL.GetText("simalerta"),
                    LangHelperPCL.GetText("naoalerta")
                );

                if (!respostaClonagem)
                {
                    MapSelecionado = MapeamentoRepository.GetByMapeamentoId(MapeamentoIdOriginal);
                    return;
                }

                await Navigation.PopAsync(false); // retorna para a lista de mapeamento

                loadingGrid.IsVisible = true; // liga o loading

                // e faz a inserção do mapeamento
                await Task.Run(() =>
                {
                    try
                    {
                        // Only a return value of 1 from this insert is reported below as a
                        // successful clone.
                        var mapeamentoInserido = MapeamentoRepository.Insert(MapSelecionado);

                        foreach (var i in MedidasControle)
                        {
                            // Each copied control is linked to the new evaluation MobileID created
                            // by LimparMapeamentoParaClonagem.
                            i.Avaliacao = MapSelecionado.MobileID_Avaliacao;
                            MedidaControleRepository.Insert(i);
                        }

                        JustificativaAlteracaoRepository.Insert(JustificativaClonagem); // insere a justificativa de alteração

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                loadingGrid.IsVisible = false; // desliga o loading

                                // The message depends only on the mapping insert; the control and
                                // justification inserts do not affect it.
                                if (mapeamentoInserido == 1)
                                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MensagemClonagemConcluido"), LangHelperPCL.GetText("BotaoAlerta"));
                                else
                                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MensagemClonagemErro"), LangHelperPCL.GetText("BotaoAlerta"));
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                            }

                        });

                    }
                    catch (Exception ex)
                    {
                        this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    }
                });

                // Task.Run is awaited, so the inserts have finished and the new row is included in
                // this reload.
                CarregarMapeamentos(UnidadeAtual); // atualiza a lista de mapeamentos

            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Turns the record passed in into a new copy in place: both OIDs and MapeamentoId become
        /// 0, mapping and evaluation get new GUID MobileIDs, both sync dates become the current UTC
        /// time, both GCRecord fields are emptied and the status becomes NovoOuAtualizado.
        /// </summary>
        public void LimparMapeamentoParaClonagem(Mapeamento mapeamento)
        {
            mapeamento.OIDAvaliacao = 0;
            mapeamento.OIDMapeamento = 0;
            mapeamento.MapeamentoId = 0;
            mapeamento.MobileID_Avaliacao =  Guid.NewGuid().ToString();
            mapeamento.MobileID_Mapeamento = Guid.NewGuid().ToString();
            mapeamento.SYNC_DATE_Mapeamento = DateTime.Now.ToUniversalTime();
            mapeamento.SYNC_DATE_Avaliacao = DateTime.Now.ToUniversalTime();
            mapeamento.GCRecord_Avaliacao = string.Empty;
            mapeamento.GCRecord_Mapeamento = string.Empty;
            mapeamento.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
        }

        /// <summary>
        /// Same reset for each control: ids zeroed, new GUID MobileID, current UTC sync date and
        /// status NovoOuAtualizado; the link to the new evaluation is set later, at insert time.
        /// </summary>
        public void LimparControlesParaClonagem(List<MedidaControle> Controles)
        {
            foreach (var c in Controles)
            {
                c.OID = 0;
                c.MedidaControleId = 0;
                c.MobileID = Guid.NewGuid().ToString();
                c.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                c.SYNC_DATE = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// ClonarEvidencias holds the source OID as text when it is not 0, else the source
        /// MobileID; for example OID 57 gives "57", while OID 0 gives the source MobileID string.
        /// Mapeamento points at the new copy's MobileID.
        /// </summary>
        public JustificativaAlteracao CriarJustificativaClonagem(int OidMapOriginal, string MobileIDMapOriginal, string MobileIDMapNovo)
        {
            var Justificativa = new JustificativaAlteracao
            {
                Mapeamento = MobileIDMapNovo,
                ClonarEvidencias = OidMapOriginal != 0 ? OidMapOriginal.ToString() : MobileIDMapOriginal,
                StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado,
                DataHorario = DateTime.Now.ToUniversalTime()
            };

            return Justificativa;
        }
        #endregion

        #region Lista Context

        /// <summary>
        /// Asks through an action sheet with cancel plus the yes and no texts. Yes runs
        /// DeletarMapeamento for the whole mapping, no runs DeletarAvaliacao for this evaluation
        /// only, and cancel returns without change; any other answer runs neither deletion but
        /// still reloads the list.
        /// </summary>
        public async void MenuDeletar(int mapId)
        {
            try
            {
                var opcoes = new string[2];
                opcoes[0] = LangHelperPCL.GetText("simalerta");
                opcoes[1] = LangHelperPCL.GetText("naoalerta");

                string DeletarMap = await DisplayActionSheet(LangHelperPCL.GetText("lblDeletarMapeamento"), LangHelperPCL.GetText("lblCancelar"), null, opcoes);

                if (DeletarMap == LangHelperPCL.GetText("lblCancelar"))
                    return;

                loadingGrid.IsVisible = true; // liga o loading

                // Both deletions catch their own errors, so the overlay is still turned off and
                // the list still reloads when one of them fails.
                await Task.Run(() =>
                {
                    if (DeletarMap == opcoes[1])
                        DeletarAvaliacao(mapId);
                    else if (DeletarMap == opcoes[0])
                        DeletarMapeamento(mapId);
                });

                loadingGrid.IsVisible = false; // desliga o loading

                CarregarMapeamentos(UnidadeAtual); // atualiza os mapeamentos da página
            }
            catch (Exception ex)
            {
                loadingGrid.IsVisible = false; // desliga o loading

                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));        
            }
        }

        /// <summary>
        /// Marks one evaluation as deleted instead of removing it: its GCRecord is set, the status
        /// becomes NovoOuAtualizado, and the UTC sync date and current user are recorded. It is
        /// saved by OID when the evaluation has one, else by the mapping MobileID; its controls are
        /// then marked the same way, and a clone justification is removed when the mapping has no
        /// OID yet.
        /// </summary>
        public void DeletarAvaliacao(int MapeamentoId)
        {
            try
            {
                // recebe o mapeamento do id
                var Map = MapeamentoRepository.GetByMapeamentoId(MapeamentoId);

                // configura o mapeamento para ser deletado
                Map.GCRecord_Avaliacao = "20";
                Map.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                Map.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                Map.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;

                if (Map.OIDAvaliacao > 0)
                    MapeamentoRepository.AlterarComOID(Map, Domain.Enums.StatusRegistro.NovoOuAtualizado);
                else
                    MapeamentoRepository.AlterarComMobileIDMapeamento(Map, Domain.Enums.StatusRegistro.NovoOuAtualizado);

                var Avaliacoes = new List<Domain.Entidades.Mapeamento>() { Map };

                // seleciona os controles da avaliação e configura os mesmos para serem deletados
                DeletarMedidasControle(Avaliacoes);

                // Verifica se o OIDMapeamento é igual a zero
                if(Map.OIDMapeamento == 0)
                    DeletarJustificativaAlteracao(Map.MobileID_Mapeamento);
            }
            catch (Exception e)
            {
                this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// With a mapping OID, every evaluation of that mapping is loaded, marked deleted in both
        /// its evaluation and mapping fields, saved in one InserirOuAlterar call, and their
        /// controls are marked. With OID 0 only this row is marked and saved by MobileID, its
        /// controls are marked, and any clone justification that points at it is removed.
        /// </summary>
        public void DeletarMapeamento(int MapeamentoId)
        {
            try
            {   // cria a lista para todas as avaliações
                var Avaliacoes = new List<Domain.Entidades.Mapeamento>();

                // recebe o mapeamento do id
                var Map = MapeamentoRepository.GetByMapeamentoId(MapeamentoId);

                if (Map.OIDMapeamento != 0)
                {
                    // seleciona todas as avaliações do Mapeamento
                    Avaliacoes = MapeamentoRepository.GetAvaliacoesMapeamento(Map.OIDMapeamento);

                    // configura as avaliações para serem deletadas
                    Avaliacoes.ForEach(x =>
                    {
                        x.GCRecord_Avaliacao = "20";
                        x.GCRecord_Mapeamento = "20";
                        x.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                        x.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                        x.SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime();
                        x.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
                        x.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;
                    });

                    // deleta todas as avaliações
                    MapeamentoRepository.InserirOuAlterar(Avaliacoes, Domain.Enums.StatusRegistro.NovoOuAtualizado);

                    // seleciona os controles das avaliações e configura eles para serem deletados
                    DeletarMedidasControle(Avaliacoes);
                }
                else
                {
                    // configura o mapeamento para ser deletado
                    Map.GCRecord_Avaliacao = "20";
                    Map.GCRecord_Mapeamento = "20";
                    Map.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                    Map.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                    Map.SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime();
                    Map.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
                    Map.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;

                    MapeamentoRepository.AlterarComMobileIDMapeamento(Map, Domain.Enums.StatusRegistro.NovoOuAtualizado);

                    Avaliacoes.Add(Map);

                    // seleciona os controles das avaliações e configura eles para serem deletados
                    DeletarMedidasControle(Avaliacoes);

                    // faz a deleção da justificativa de clonagem caso existe
                    DeletarJustificativaAlteracao(Map.MobileID_Mapeamento);
                }
            }
            catch (Exception e)
            {
                this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Controls are fetched per evaluation by its OID and MobileID, marked deleted with the UTC
        /// sync date and current user, and saved together in one AlterarMedidasPorID call after the
        /// loop; an empty evaluation list still leads to that call with an empty list.
        /// </summary>
        public void DeletarMedidasControle(List<Domain.Entidades.Mapeamento> Avaliacoes)
        {
            try
            {

                List<MedidaControle> medidas = new List<MedidaControle>();

                foreach (var avaliacao in Avaliacoes)
                {
                    var controles = MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(avaliacao.OIDAvaliacao, avaliacao.MobileID_Avaliacao);

                    controles.ForEach(x =>
                    {
                        x.GCRecord = "20";
                        x.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                        x.SYNC_DATE = DateTime.UtcNow.ToUniversalTime();
                        x.UsuarioAlteracao = App.UsuarioLogado.UserName;
                    });
                    medidas.AddRange(controles);
                }

                MedidaControleRepository.AlterarMedidasPorID(medidas);
            }
            catch (Exception e)
            {
                this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Any error from the justification delete is swallowed, so it does not interrupt the
        /// caller's deletion.
        /// </summary>
        public void DeletarJustificativaAlteracao(string MobileID_Map)
        {

            try
            {
                // deletar a justificativa com o mapeamento destino caso ela exista
                JustificativaAlteracaoRepository.DeletarJustificativaClonagem(MobileID_Map);
            }
            catch (Exception ex) { }
        }
        #endregion

        /// <summary>
        /// Hides the new button and shows the overlay before popping; if the pop throws, the button
        /// returns only for users with a create right.
        /// </summary>
        private async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            try
            {
                BtnNovo.IsVisible = false;
                
                loadingGrid.IsVisible = true; // liga o loading
                await Task.Delay(200);

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamentoPage(CalleRoToolbar_VoltarClicked)");
                BtnNovo.IsVisible = Permissao != null && Permissao.Criar;
                loadingGrid.IsVisible = false; // desliga o loading
            }
        }

        /// <summary>
        /// Sends the hardware back button through the toolbar handler and returns true, which tells
        /// Xamarin.Forms the press was handled so it does not pop the page a second time.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                CalleRoToolbar_VoltarClicked(this, new EventArgs());
                return true;
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "Lista Mapeamento Page OnBackButtonPressed");
                loadingGrid.IsVisible = false; // desliga o loading
                return true;
            }
        }

        /// <summary>
        /// Opens the legend page: it is built on a worker thread, pushed on the main thread after a
        /// 200 ms wait, and the overlay and new button are restored once the push completes.
        /// </summary>
        private void Icone_Tapped(object sender, EventArgs e)
        {
            BtnNovo.IsVisible = false;
            loadingGrid.IsVisible = true; // liga o loading

            Task.Run(async () =>
            {
                LegendaPage telaLegendaPage = new LegendaPage();

                await Task.Delay(200);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(telaLegendaPage); // abre tela de Legenda de mapeamento

                    loadingGrid.IsVisible = false;

                    BtnNovo.IsVisible = Permissao != null && Permissao.Criar;
                });

            });
        }

        /// <summary>
        /// Runs when another page covers this one or it is removed, so it clears the overlay left
        /// on by the navigation handlers and resets the new button by create right before the user
        /// comes back.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            BtnNovo.IsVisible = Permissao != null && Permissao.Criar;

            base.OnDisappearing();
        }
    }
}
