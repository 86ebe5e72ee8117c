/*
 * A tabbed page that loads a unit's WCM task, fills detail, control and risk tabs for it, and
 * saves the assessment. Both constructors pick the unit's key, load its task and call
 * PopularTelas, which builds the tabs and sets edit rights from the logged-in user's permissions.
 * The save button works in two steps. The first press switches the tabs to edit mode. A later
 * press adds up the risk scores into a new TarefaWCM, then either asks for a justification or
 * saves at once. SalvarDadosTarefa reads that TarefaWCM, so it must run after the button handler
 * has built it.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TabsWCM;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    public partial class AvaliacaoWCM : TabbedPage
    {
        #region Delegate

        /// <summary>
        /// Signature of SalvarClicado; it receives the parent unit given to the constructor, not
        /// the unit being assessed.
        /// </summary>
        public delegate void SalvarClicked(Unidade Unidade);

        #endregion Delegate

        #region Events

        /// <summary>
        /// Raised at the end of SalvarDadosTarefa, once everything is stored and just before the
        /// page pops.
        /// </summary>
        public event SalvarClicked SalvarClicado;

        #endregion Events

        #region Properties

        /// <summary>
        /// Rebuilt on every save press; SalvarDadosTarefa stamps child records with its Tarefa key,
        /// so it stays null until the button handler has run.
        /// </summary>
        private TarefaWCM TarefaWCM { get; set; }

        private Unidade UnidadeSelecionada { get; set; }

        /// <summary>
        /// Taken from the loaded task at construction and copied into each rebuilt TarefaWCM so the
        /// save targets the same task; a value above zero marks an existing task.
        /// </summary>
        private int IDTarefaWCM { get; set; }

        private Unidade UnidadePaiTarefas { get; set; }

        /// <summary>
        /// Set only when the user switches to edit mode; with positive IDs it decides whether a
        /// justification is required.
        /// </summary>
        private bool Editing { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Any failure, such as a null unit or a repository error, is caught and shown as an alert,
        /// which leaves the page partly built. This overload passes 0 as the risk tab's ID.
        /// </summary>
        public AvaliacaoWCM(Unidade Objeto, string Hierarquia, Unidade UnidadePaiTarefas)
        {
            try
            {
                this.InitializeComponent();

                NavigationPage.SetBackButtonTitle(this, "");
                if (Objeto == null)
                {
                    throw new Exception("Houve um erro ao selecionar a unidade!");
                }

                this.UnidadePaiTarefas = UnidadePaiTarefas;
                // An OID of zero or less means the unit is keyed by its MobileID; OID 15 gives
                // "15", while OID 0 gives the MobileID string.
                var MobileID = Objeto.OID <= 0 ? Objeto.MobileID : Objeto.OID.ToString();

                Objeto.TarefaWCM = TarefaWCMRepository.RetornarPorOID(MobileID);

                // The loaded task is dereferenced directly, so a missing task ends in the catch
                // block and shows an alert.
                this.IDTarefaWCM = Objeto.TarefaWCM.IDTarefaWCM;
                UnidadeSelecionada = Objeto;
                PopularTelas(Hierarquia, 0);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Same steps as the other constructor, except that WCMID is forwarded to the risk tab
        /// instead of 0.
        /// </summary>
        public AvaliacaoWCM(Unidade Objeto, string Hierarquia, Unidade UnidadePaiTarefas, int WCMID)
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetBackButtonTitle(this, "");
                if (Objeto == null)
                {
                    throw new Exception("Houve um erro ao selecionar a unidade!");
                }

                this.UnidadePaiTarefas = UnidadePaiTarefas;

                var MobileID = Objeto.OID <= 0 ? Objeto.MobileID : Objeto.OID.ToString();

                Objeto.TarefaWCM = TarefaWCMRepository.RetornarPorOID(MobileID);

                this.IDTarefaWCM = Objeto.TarefaWCM.IDTarefaWCM;
                UnidadeSelecionada = Objeto;

                PopularTelas(Hierarquia, WCMID);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        #endregion Constructors

        #region Methods

        public void PopularTelas(string Hierarquia, int ID)
        {
            // Only the first "WCMASSESSMENT" entry counts; if there is none, the toolbar is
            // cleared and the tabs become read-only.
            var Permissao = App.UsuarioLogado.Permissoes.Where(x => x.Tela == "WCMASSESSMENT").FirstOrDefault();

            if (Permissao == null || (!Permissao.Criar && !Permissao.Editar))
            {
                this.ToolbarItems.Clear();
            }

            DetalhePage.AdicionarConfiguracoesPage(UnidadeSelecionada, Hierarquia);
            ControlePage.ConstruirTela(UnidadeSelecionada);
            // The ID is forwarded to the risk tab only; the first constructor always passes 0
            // here.
            Risco.ContruirTela(UnidadeSelecionada, ID);

            DetalhePage.Title = LangHelperPCL.GetText("TituloDetalhe");
            ControlePage.Title = LangHelperPCL.GetText("TituloControles");
            Risco.Title = LangHelperPCL.GetText("TituloRisco");

            // Repeats the toolbar condition, inverted; only the detail and control tabs receive
            // this flag.
            var Editar = (Permissao == null || (!Permissao.Criar && !Permissao.Editar)) ? false : true;
            DetalhePage.PermissaoAlteracao = Editar;
            ControlePage.PermissaoAlteracao = Editar;
        }

        private void BTNSalvar_Clicked(object sender, System.EventArgs e)
        {
            // The button's text holds the state. "Editar" means read mode, so that press unlocks
            // all three tabs and relabels the button; any other text saves.
            if (this.btnSalvar.Text == "Editar")
            {
                this.btnSalvar.Text = "Salvar";
                this.btnSalvar.Icon = "save.png";
                this.DetalhePage.LockUnlockControls(true);
                this.ControlePage.LockUnlockControls(true);
                this.Risco.LockUnlockControls(true);
                this.Editing = true;
            }
            else
            {
                try
                {
                    // Scores are summed and maximised as doubles, then Convert.ToInt32 rounds to
                    // the nearest integer. Max throws on an empty list, and the catch below shows
                    // that as an alert.
                    var RiscoTotalAntes = Convert.ToInt32((Risco.wcmAssesments.Select(x => (double)x.TotalAntes).Sum()));
                    var RiscoTotalDepois = Convert.ToInt32((Risco.wcmAssesments.Select(x => (double)x.TotalDepois).Sum()));

                    var RiscoMaiorAntes = Convert.ToInt32((Risco.wcmAssesments.Select(x => (double)x.TotalAntes).Max()));
                    var RiscoMaiorDepois = Convert.ToInt32((Risco.wcmAssesments.Select(x => (double)x.TotalDepois).Max()));

                    // Looked up only to reuse an existing MobileID; without one a new GUID is
                    // generated.
                    var Task = WCMRepository.GetTarefaWCMByID(UnidadeSelecionada.OID, UnidadeSelecionada.MobileID);

                    this.TarefaWCM = new TarefaWCM
                    {
                        Registro = StatusRegistro.NovoOuAtualizado,
                        Tarefa = UnidadeSelecionada.OID <= 0 ? UnidadeSelecionada.MobileID : UnidadeSelecionada.OID.ToString(),
                        RiscoTotalAntes = RiscoTotalAntes,
                        RiscoTotalDepois = RiscoTotalDepois,
                        ReferenciaRiscoLegal = DetalhePage.GetReferencia(),
                        DescricaoMedidasControle = ControlePage.GetContramedidas(),
                        UsuarioAlteracao = App.UsuarioLogado.UserName,
                        PlanoAcao = ControlePage.GetPlanoAcao(),
                        PercentualMelhoria = CalcularPorcentagemMelhoria(RiscoTotalAntes, RiscoTotalDepois),
                        MaiorRiscoAntes = RiscoMaiorAntes,
                        MaiorRiscoDepois = RiscoMaiorDepois,
                        SYNC_DATE = DateTime.UtcNow,
                        MobileID = Task != null && !string.IsNullOrEmpty(Task.MobileID) ? Task.MobileID : Guid.NewGuid().ToString(),
                        IDTarefaWCM = this.IDTarefaWCM,
                        Motivo = DetalhePage.GetMotivoID()
                    };

                    // A justification is needed only when an existing task (ID above 0) on a unit
                    // with a positive OID was edited on this page. The save then resumes from the
                    // justification page's event; otherwise it runs immediately.
                    if (TarefaWCM.IDTarefaWCM > 0 && Editing && UnidadeSelecionada.OID > 0)
                    {
                        var JustificativaPage = new JustificativaAlteracaoPage(UnidadeSelecionada.OID);
                        JustificativaPage.BotaoSalvarClicado += JustificativaPage_BotaoSalvarClicado;
                        Navigation.PushAsync(JustificativaPage);
                    }
                    else
                    {
                        SalvarDadosTarefa();
                    }
                }
                catch (Exception ex)
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            }
        }

        /// <summary>
        /// Prefixes the user's text with the list of changed hazards, stores the justification,
        /// then runs the normal save.
        /// </summary>
        private void JustificativaPage_BotaoSalvarClicado(object sender, JustificativaEventArgs e)
        {
            try
            {
                e.Justificativa.Descricao = GerarDescricao(e.Justificativa.Descricao);
                SalvarJustificativa(e.Justificativa);
                SalvarDadosTarefa();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Stores modified controls, modified assessments, assessment options and finally the task.
        /// It then updates the auxiliary copy, raises SalvarClicado and pops the page.
        /// </summary>
        public void SalvarDadosTarefa()
        {
            var ControlesModificados = ControlePage.RetornarDadosModificados();

            if (ControlesModificados != null)
            {
                // Each modified control gets the current UTC time, a new-or-updated status and the
                // task key before it is stored.
                ControlesModificados.ToList().ForEach(x =>
                {
                    x.SYNC_DATE = DateTime.UtcNow;
                    x.Registro = StatusRegistro.NovoOuAtualizado;
                    x.Tarefa = TarefaWCM.Tarefa;
                });
            }

            ControleTarefaWCMRepository.InserirOuAtualizar(ControlesModificados);

            var WCMModificados = Risco.RetornarDadosModificados();

            if (WCMModificados != null)
            {
                // Each modified assessment gets the same stamping as the controls.
                WCMModificados.ToList().ForEach(x =>
                {
                    x.SYNC_DATE = DateTime.UtcNow;
                    x.Registro = StatusRegistro.NovoOuAtualizado;
                    x.Tarefa = TarefaWCM.Tarefa;
                });
            }

            AssessmentRepository.InserirOuAtualizar(WCMModificados);

            WCMAssessmentOpcaoRepository.InserirOuAtualizar(Risco.RetornarVariaveisAssessmentParaSalvar());

            TarefaWCMRepository.InserirOuAtualizar(TarefaWCM);

            TarefaWCMAuxiliar.UpdateTarefaWCM(TarefaWCM);

            // Passes the parent unit so the caller can refresh its list.
            SalvarClicado?.Invoke(UnidadePaiTarefas);

            Navigation.PopAsync();
        }

        private void SalvarJustificativa(JustificativaAlteracao Justificativa)
        {
            JustificativaAlteracaoRepository.Insert(Justificativa);
        }

        /// <summary>
        /// Returns the user's text and a blank line, then one block per assessment marked
        /// Modificado. Each block holds the hazard description and "before &gt;&gt;&gt; after"
        /// weights for P, S and R, such as " P: 3 &gt;&gt;&gt; 1".
        /// </summary>
        private string GerarDescricao(string justificativa)
        {
            var Listagem = $"{justificativa}\n\n";
            var perigos = PerigosWCMRepository.Get();
            foreach (var assessment in Risco.wcmAssesments)
            {
                if (assessment.Modificado == TipoModificado.Modificado)
                {
                    // The hazard is matched by OIDPerigo; with no match, FirstOrDefault returns
                    // null, so reading Descricao throws and the caller's catch shows an alert.
                    var ItemEditado = $"{perigos.Where(x => x.OID == assessment.OIDPerigo).FirstOrDefault().Descricao}\n" +
                        $" P: {assessment.ProbabilidadeAntesPeso} >>> {assessment.ProbabilidadeDepoisPeso}\n" +
                        $" S: {assessment.SeveridadeAntesPeso} >>> {assessment.SeveridadeDepoisPeso}\n" +
                        $" R: {assessment.RiscoAntesPeso} >>> {assessment.RiscoDepoisPeso}\n\n";
                    Listagem = $"{Listagem}{ItemEditado}";
                }
            }
            return Listagem;
        }

        /// <summary>
        /// Returns the percentage drop from the before total to the after total.
        /// </summary>
        public double CalcularPorcentagemMelhoria(int SomaRiscoAntes, int SomaRiscoDepois)
        {
            double PorcentagemMelhoria = 0;
            //Nenhuma melhoria
            if (SomaRiscoDepois >= SomaRiscoAntes)
            {
                PorcentagemMelhoria = 0;
            }
            //Todos os riscos antes e depois, resolvidos
            else if (SomaRiscoDepois <= 0)
            {
                // Reached only when the after total is below the before total and at most 0, such
                // as 12 before and 0 after.
                PorcentagemMelhoria = 100;
            }
            else
            {
                // Integer arithmetic truncates before the result becomes a double: 30 before and
                // 20 after gives (10*100)/30 = 33, not 33.33.
                PorcentagemMelhoria = ((SomaRiscoAntes - SomaRiscoDepois) * 100) / SomaRiscoAntes;
            }
            return PorcentagemMelhoria;
        }

        #endregion Methods
    }
}
