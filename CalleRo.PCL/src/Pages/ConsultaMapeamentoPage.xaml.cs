/*
 * Lists assessment summary rows for the units under a given result's unit, grouped under one
 * header per unit, and lets the user open a detail page, clone a record or delete one. Loading
 * runs on a background task and touches controls only through Device.BeginInvokeOnMainThread.
 * PopularListView runs again after a save on the detail page, a clone or a delete. Cloning takes
 * two steps: a context menu stores the record in MapSelecionado and opens a task search page, and
 * the "TarefaSelecionada" message subscribed in PopularListView later finishes the copy. Deletion
 * updates mapping, assessment and control-measure records with a GCRecord value and
 * NovoOuAtualizado status rather than removing them.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.MapeamentoTab;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace CalleRo.PCL.Pages
{
    public partial class ConsultaMapeamentoPage : ContentPage
    {
        /// <summary>
        /// One ListView group: the list itself holds the group's rows, and Unidade is the header
        /// item shown by the group header template.
        /// </summary>
        public class MapeamentoConsultaList : List<AvaliacaoConsultaSumario>
        {
            public Unidade Unidade { get; set; }
            /// <summary>
            /// Returns the instance itself, so bindings see the same rows under a named property.
            /// </summary>
            public List<AvaliacaoConsultaSumario> Mapeamentos => this;
        }

        /// <summary>
        /// Set on the background task just before PopularListView runs; its unit and class drive
        /// the query.
        /// </summary>
        public Domain.Entidades.ResultadoMapeamentoUnidade Resultado;
        /// <summary>
        /// Record chosen for cloning in menuClonar_Clicked. It stays in this field until the
        /// "TarefaSelecionada" message arrives, because the task search page sits in between.
        /// </summary>
        private Mapeamento MapSelecionado { get; set; }
        private int IDMapSelecionado { get; set; }
        private List<MapeamentoConsultaList> MapeamentosEUnidades { get; set; }
        private List<Unidade> Unidades { get; set; }
        private List<AvaliacaoConsultaSumario> Mapeamentos { get; set; }
        /// <summary>
        /// Read once in the constructor from the logged-in user's permission for screen
        /// "ORLAPAAVALIACAO". Both tap handlers ignore rows while it is false.
        /// </summary>
        private bool PermissaoNavegarMapeamentoPage;

        /// <summary>
        /// Localized menu label, exposed as a property so XAML can bind to it through
        /// BindingContext = this.
        /// </summary>
        public string lblClonar
        {
            get { return LangHelperPCL.GetText("lblClonar"); }
        }
        public string lblExcluir
        {
            get { return LangHelperPCL.GetText("lblExcluir"); }
        }

        /// <summary>
        /// Hides the list and starts loading on a worker thread so the constructor returns at once.
        /// PopularListView shows the list when the rows are ready.
        /// </summary>
        public ConsultaMapeamentoPage(Domain.Entidades.ResultadoMapeamentoUnidade Resultado)
        {
            InitializeComponent();
            PermissaoNavegarMapeamentoPage = App.UsuarioLogado.Permissoes.Where(x => x.Tela == "ORLAPAAVALIACAO").FirstOrDefault().Navegar;
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetBackButtonTitle(this, "");

            // The page is its own binding context, so lblClonar and lblExcluir resolve against it.
            this.BindingContext = this;
            this.ListViewMapeamentos.GroupHeaderTemplate = new DataTemplate(typeof(Controls.CalleRoViewCellEstrutura));
            this.ListViewMapeamentos.IsVisible = false;
            Task.Run(() =>
            {
                this.Resultado = Resultado;
                PopularListView();
            });
        }

        /// <summary>
        /// Builds the grouped rows and then, on the main thread, binds them and replaces the
        /// spinner with the list. It is called from background tasks and also directly from the
        /// clone and delete paths.
        /// </summary>
        public void PopularListView()
        {
            MapeamentosEUnidades = new List<MapeamentoConsultaList>();

            // The shared static unit list is filled for the duration of RetornarUnidadesFilhas and
            // reset to an empty list right after.
            UnidadeAuxiliar.TodasUnidades = UnidadeRepository.GetAll();
            Unidades = UnidadeAuxiliar.RetornarUnidadesFilhas(Resultado._Unidade);
            UnidadeAuxiliar.TodasUnidades = new List<Unidade>();

            // Only units with Tipo 1 are sent to the summary query. Other unit kinds in the
            // subtree are dropped.
            List<int> OIDUnidades = Unidades.Where(x => x.Tipo == 1).Select(x => x.OID).ToList();

            Mapeamentos = GridRepository.RetornarSumarioSELSAVIO(OIDUnidades, Resultado.Classe);


            // Groups rows by their integer unit OID and swaps each key for the matching Tipo 1
            // Unidade. For example, rows with Unidade 12, 12 and 30 give two groups keyed by units
            // 12 and 30; a key with no match becomes null.
            var group = Mapeamentos.GroupBy(a => a.Unidade, (a, b) => new { key = Unidades.Where(y => y.OID == a && y.Tipo == 1).FirstOrDefault(), Lista = b.ToList() }).ToList();

            foreach(var item in group)
            {
                var lista = new MapeamentoConsultaList();
                lista.AddRange(item.Lista);
                lista.Unidade = item.key;
                if(lista.Count > 0)
                {
                    MapeamentosEUnidades.Add(lista);
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                this.ListViewMapeamentos.ItemsSource = MapeamentosEUnidades;
                this.BTNCarregando.IsRunning = false;
                this.BTNCarregando.IsVisible = false;
                this.BTNCarregando.IsEnabled = false;
                this.ListViewMapeamentos.IsVisible = true;
                // Unsubscribing first keeps a single handler even though this method runs again
                // after each save, clone or delete. Without it, one message would start several
                // clones.
                MessagingCenter.Unsubscribe<Mensageira, string>(App.Mensageira, "TarefaSelecionada");
                MessagingCenter.Subscribe<Mensageira, string>(App.Mensageira, "TarefaSelecionada", (sender, oidTarefa) => {
                 TarefaSelecionadaParaClonagem(oidTarefa);
                });
            });
        }



        /// <summary>
        /// Clearing SelectedItem raises this event again with a null item, which the null check
        /// ignores. It also lets the same row be selected again later.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            this.ListViewMapeamentos.SelectedItem = null;

            if (e.SelectedItem != null && PermissaoNavegarMapeamentoPage)
            {
                this.loadingGrid.IsVisible = true;

                // The unit lookup, the grid row query and building DetalheMapeamentoPage run off
                // the UI thread. Only subscribing and pushing happen on the main thread.
                Task.Run(() =>
                {

                    var item = e.SelectedItem as AvaliacaoConsultaSumario;
                    var UnidadeDaLinha = UnidadeRepository.GetUnidadeByOID(item.Unidade);
                    
                    var linha = PCL.Banco.Repositorios.GridRepository.RetornarLinhaGrid(item.OIDMapeamento, item.OIDAvaliacao);

                    // The static Unidade.Hierarquia is set to the row's unit hierarchy before the
                    // detail page is built.
                    Unidade.Hierarquia = UnidadeAuxiliar.RetornarHierarquia(UnidadeDaLinha);

                    var Page = new DetalheMapeamentoPage(linha);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Saving on the detail page calls Page_OnSalvarClicado, which reloads this
                    // list.
                    Page.OnSalvarClicado += Page_OnSalvarClicado;

                    NavigationPage.SetBackButtonTitle(Page, "");
                    Navigation.PushAsync(Page);
                    this.loadingGrid.IsVisible = false;
                });
                });
            }
        }

        /// <summary>
        /// The int argument is not used. It shows the spinner, hides the list, and rebuilds it on a
        /// worker thread.
        /// </summary>
        private void Page_OnSalvarClicado(int i)
        {
            this.BTNCarregando.IsRunning = true;
            this.BTNCarregando.IsVisible = true;
            this.BTNCarregando.IsEnabled = true;
            this.ListViewMapeamentos.IsVisible = false;
            Task.Run(() =>
            {
                PopularListView();
            });
        }

        /// <summary>
        /// Same flow as ListView_ItemSelected, but it does not clear the selection, and the
        /// back-button title is set after the push.
        /// </summary>
        private void ListViewMapeamentos_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (e.Item != null && PermissaoNavegarMapeamentoPage)
            {
                this.loadingGrid.IsVisible = true;

                Task.Run(() =>
                {    var item = e.Item as AvaliacaoConsultaSumario;
                    var UnidadeDaLinha = UnidadeRepository.GetUnidadeByOID(item.Unidade);
                    
                    var linha = PCL.Banco.Repositorios.GridRepository.RetornarLinhaGrid(item.OIDMapeamento, item.OIDAvaliacao);

                    Unidade.Hierarquia = UnidadeAuxiliar.RetornarHierarquia(UnidadeDaLinha);

                    var Page = new DetalheMapeamentoPage(linha);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Page.OnSalvarClicado += Page_OnSalvarClicado;

                    Navigation.PushAsync(Page);
                    this.loadingGrid.IsVisible = false;
                    NavigationPage.SetBackButtonTitle(Page, "");
                });
                });
            }

        }

        /// <summary>
        /// Shows the loading overlay and waits 200 ms before popping. The overlay is cleared only
        /// when the pop throws; in that case the error is logged and the page stays.
        /// </summary>
        private async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            try
            {
                this.loadingGrid.IsVisible = true;
                await Task.Delay(200);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ListaMapeamentoPage(CalleRoToolbar_VoltarClicked)");

                this.loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so navigation goes only through the
        /// delayed pop in CalleRoToolbar_VoltarClicked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CalleRoToolbar_VoltarClicked(this, new EventArgs());

            return true;
        }

        public void menuDeletar_Clicked(object sender, EventArgs e)
        {
            var item = (MenuItem)sender;
            // CommandParameter carries the row's assessment OID (the query rows have no local mapping ID), so the
            // local mapping ID is looked up from it.
            var mapid = MapeamentoRepository.GetMapeamentoByAvaliacao(int.Parse(item.CommandParameter.ToString())).MapeamentoId;
            this.MenuDeletar(mapid);
        }

        /// <summary>
        /// Stores the record found by the row's assessment OID, then opens the task search page
        /// without animation. The copy itself happens in TarefaSelecionadaParaClonagem.
        /// </summary>
        private async void menuClonar_Clicked(object sender, EventArgs e)
        {
            MapSelecionado = new Mapeamento();
            var item = ((MenuItem)sender);
            var OID = int.Parse(((MenuItem)sender).CommandParameter.ToString());
            var map = MapeamentoRepository.GetMapeamentoByAvaliacao(OID);
            MapSelecionado = map;
            await Navigation.PushAsync(new PesquisarTarefaPage(), false);
        }
        /// <summary>
        /// Finishes a clone once the "TarefaSelecionada" message delivers a task OID string, which
        /// is written into MapSelecionado.Unidade.
        /// </summary>
        private async void TarefaSelecionadaParaClonagem(string OIDTarefa)
        {
            MapSelecionado.Unidade = OIDTarefa.ToString();
            // Control measures are fetched by the original assessment OID and mobile ID before
            // LimparMapeamentoParaClonagem resets those keys; after the reset the query would no
            // longer match.
            List<MedidaControle> MedidasControle = Banco.Repositorios.MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(MapSelecionado.OIDAvaliacao, MapSelecionado.MobileID_Avaliacao);
            // The original keys are copied out because the reset below overwrites them in
            // MapSelecionado. The justification and the re-fetch on "no" both need them.
            var OidMapOriginal = MapSelecionado.OIDMapeamento;
            var MapeamentoIdOriginal = MapSelecionado.MapeamentoId;
            var MobileIDMapOriginal = MapSelecionado.MobileID_Mapeamento;
            LimparControlesParaClonagem(MedidasControle);
            LimparMapeamentoParaClonagem(MapSelecionado);
            JustificativaAlteracao JustificativaClonagem = CriarJustificativaClonagem(OidMapOriginal, MobileIDMapOriginal, MapSelecionado.MobileID_Mapeamento);


            var result = await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MensagemClonagemConfirmaca"), LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta"));

            // Saying no fetches MapSelecionado again, so a later clone starts from the stored record.
            if (!result)
            {
                MapSelecionado = MapeamentoRepository.GetByMapeamentoId(MapeamentoIdOriginal);
                return;
            }
            // Pops the page on top of the stack without animation before the inserts start.
            await Navigation.PopAsync(false);

            loadingGrid.IsVisible = true;
            await Task.Run(() =>
             {
                 // A return value of 1 is treated as a successful insert when choosing the message
                 // below. The control measures and justification are inserted either way.
                 var mapeamentoInserido = MapeamentoRepository.Insert(MapSelecionado);
                 foreach (var item in MedidasControle)
                 {
                     // Each copied measure is pointed at the clone's new assessment mobile ID,
                     // because its old link was cleared.
                     item.Avaliacao = MapSelecionado.MobileID_Avaliacao;
                     Banco.Repositorios.MedidaControleRepository.Insert(item);
                 }
                 JustificativaAlteracaoRepository.Insert(JustificativaClonagem);
                 Device.BeginInvokeOnMainThread(async () =>
                 {
                     loadingGrid.IsVisible = false;
                     if (mapeamentoInserido == 1)
                     {
                         await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MensagemClonagemConcluido"), LangHelperPCL.GetText("BotaoAlerta"));
                     }
                     else
                     {
                         await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MensagemClonagemErro"), LangHelperPCL.GetText("BotaoAlerta"));
                     }
                 });


             });


            // Runs after the insert task has been awaited, so the reloaded list includes the
            // clone.
            PopularListView();
        }
        /// <summary>
        /// Turns a loaded record into a new one. Server OIDs and the local ID go to 0, fresh GUID
        /// mobile IDs are issued for assessment and mapping, and sync dates are set to now in UTC.
        /// GCRecord fields are emptied and the status is NovoOuAtualizado, so the copy is saved as
        /// a new row.
        /// </summary>
        public void LimparMapeamentoParaClonagem(Mapeamento mapeamento)
        {
            mapeamento.OIDAvaliacao = 0;
            mapeamento.OIDMapeamento = 0;
            mapeamento.MapeamentoId = 0;
            mapeamento.MobileID_Avaliacao = Guid.NewGuid().ToString();
            mapeamento.MobileID_Mapeamento = Guid.NewGuid().ToString();
            mapeamento.SYNC_DATE_Mapeamento = DateTime.Now.ToUniversalTime();
            mapeamento.SYNC_DATE_Avaliacao = DateTime.Now.ToUniversalTime();
            mapeamento.GCRecord_Avaliacao = string.Empty;
            mapeamento.GCRecord_Mapeamento = string.Empty;
            mapeamento.StatusRegistro = StatusRegistro.NovoOuAtualizado;
        }
        /// <summary>
        /// Same reset for each control measure, in place. It has to run before the measures are
        /// re-linked and inserted in TarefaSelecionadaParaClonagem.
        /// </summary>
        public void LimparControlesParaClonagem(List<MedidaControle> Controles)
        {
            foreach (var item in Controles)
            {
                item.OID = 0;
                item.MedidaControleId = 0;
                item.MobileID = Guid.NewGuid().ToString();
                item.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                item.SYNC_DATE = DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Links the clone, through its new mapping mobile ID, to the source mapping. The source is
        /// given by its server OID when there is one, or otherwise by its mobile ID. For example,
        /// OID 57 gives ClonarEvidencias "57", while OID 0 gives the original mobile ID string.
        /// </summary>
        public JustificativaAlteracao CriarJustificativaClonagem(int OidMapOriginal, string MobileIDMapOriginal, string MobileIDMapNovo)
        {
            var JustificativaCriada = new JustificativaAlteracao();
            JustificativaCriada.Mapeamento = MobileIDMapNovo;
            JustificativaCriada.ClonarEvidencias = (OidMapOriginal != 0) ? OidMapOriginal.ToString() : MobileIDMapOriginal;

            JustificativaCriada.StatusRegistro = StatusRegistro.NovoOuAtualizado;
            JustificativaCriada.DataHorario = DateTime.Now.ToUniversalTime();
            return JustificativaCriada;
        }
        #region Remover Map/Aval
        /// <summary>
        /// "Yes" removes the whole mapping, "No" removes only the assessment, and cancel does
        /// nothing. The record updates run on a worker thread, and the list is then reloaded.
        /// </summary>
        public async void MenuDeletar(int mapId)
        {
            string DeletarMap;
            string SimDeletar;
            string NaoDeletar;

            try
            {
                // The assignments inside the array initializer keep the two localized labels, so
                // the chosen action can be compared against them inside the task.
                string[] opcoes = { SimDeletar = LangHelperPCL.GetText("simalerta"), NaoDeletar = LangHelperPCL.GetText("naoalerta") };

                var action = await DisplayActionSheet(LangHelperPCL.GetText("lblDeletarMapeamento"), LangHelperPCL.GetText("lblCancelar"), null, opcoes);

                DeletarMap = action;

                if (DeletarMap == LangHelperPCL.GetText("lblCancelar"))
                    return;

                loadingGrid.IsVisible = true;

                await Task.Run(() =>
                {

                    if (DeletarMap == NaoDeletar)
                    {
                        this.DeletarAvaliacao(mapId);
                        return;
                    }

                    if (DeletarMap == SimDeletar)
                    {
                        this.DeletarMapeamento(mapId);
                    }
                   
                });
                loadingGrid.IsVisible = false;
                PopularListView();
            }
            catch (Exception Erro)
            {
                loadingGrid.IsVisible = false;
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + Erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Marks one assessment and its control measures. Records with a server OID are updated by
        /// OID, and local-only ones by mapping mobile ID.
        /// </summary>
        public void DeletarAvaliacao(int MapeamentoId)
        {
            try
            {
                Mapeamento mapeamento = MapeamentoRepository.GetByMapeamentoId(MapeamentoId);
                mapeamento.GCRecord_Avaliacao = "20";
                mapeamento.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                mapeamento.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                mapeamento.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;

                if(mapeamento.OIDAvaliacao > 0)
                {
                    MapeamentoRepository.AlterarComOID(mapeamento, StatusRegistro.NovoOuAtualizado);
                }
                else
                {
                    MapeamentoRepository.AlterarComMobileIDMapeamento(mapeamento, StatusRegistro.NovoOuAtualizado);
                }

                List<Mapeamento> mapeamentos = new List<Mapeamento>()
                {
                   mapeamento
                };
                DeletarMedidasControle(mapeamentos);
                // A mapping with no server OID exists only locally, so the clone justification
                // that points at its mobile ID is deleted as well.
                if(mapeamento.OIDMapeamento == 0)
                {
                    DeletarJustificativaAlteracao(mapeamento.MobileID_Mapeamento);
                }
            }
            catch (Exception e)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }
        /// <summary>
        /// When the mapping has a server OID, every assessment row of that mapping is marked on
        /// both its assessment and mapping fields and saved in one call. Otherwise only this local
        /// record is marked, and its clone justification is removed.
        /// </summary>
        public void DeletarMapeamento(int MapeamentoId)
        {
            try
            {
                List<Mapeamento> Mapeamentos = new List<Mapeamento>();
                Mapeamento mapeamento = MapeamentoRepository.GetByMapeamentoId(MapeamentoId);
                if(mapeamento.OIDMapeamento!= 0)
                {
                    Mapeamentos = MapeamentoRepository.GetAvaliacoesMapeamento(mapeamento.OIDMapeamento);
                    Mapeamentos.ForEach(x =>
                    {
                        x.GCRecord_Avaliacao = "20";
                        x.GCRecord_Mapeamento = "20";
                        x.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                        x.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                        x.SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime();
                        x.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
                        x.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;
                    });

                    MapeamentoRepository.InserirOuAlterar(Mapeamentos,StatusRegistro.NovoOuAtualizado);
                    #region Alterar medidas de controle

                    DeletarMedidasControle(Mapeamentos);

                    #endregion
                }
                else
                {
                    mapeamento.GCRecord_Avaliacao = "20";
                    mapeamento.GCRecord_Mapeamento = "20";
                    mapeamento.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                    mapeamento.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                    mapeamento.SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime();
                    mapeamento.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
                    mapeamento.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;
                    MapeamentoRepository.AlterarComMobileIDMapeamento(mapeamento, StatusRegistro.NovoOuAtualizado);
                    Mapeamentos.Add(mapeamento);
                    DeletarMedidasControle(Mapeamentos);
                    DeletarJustificativaAlteracao(mapeamento.MobileID_Mapeamento);
                }
            }
            catch (Exception e)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Collects the measures of every given assessment, marks each one, and sends them to the
        /// repository in a single batch call. An empty input still makes that call, with an empty
        /// list.
        /// </summary>
        public void DeletarMedidasControle(List<Mapeamento> Avaliacoes)
        {
            try
            {
                List<MedidaControle> AlterarMedidas = new List<MedidaControle>();
                foreach (var item in Avaliacoes)
                {
                    List<MedidaControle> medidasAnteigas = Banco.Repositorios.MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(item.OIDAvaliacao, item.MobileID_Avaliacao);
                    medidasAnteigas.ForEach(x =>
                    {
                        x.GCRecord = "20";
                        x.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                        x.SYNC_DATE = DateTime.UtcNow.ToUniversalTime();
                        x.UsuarioAlteracao = App.UsuarioLogado.UserName;
                    });
                    AlterarMedidas.AddRange(medidasAnteigas);
                }
                Banco.Repositorios.MedidaControleRepository.AlterarMedidasPorID(AlterarMedidas);

            }
            catch (Exception e)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro : " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Any exception from removing the justification is ignored, so it never reaches the
        /// caller.
        /// </summary>
        public void DeletarJustificativaAlteracao(string MobileID_Map)
        {
            try
            {
                JustificativaAlteracaoRepository.DeletarJustificativaClonagem(MobileID_Map);
            }
            catch (Exception)
            {

            }
        }
        #endregion


    }
}
