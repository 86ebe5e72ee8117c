/*
 * Shows and edits one Mapeamento record for a selected unit, either as a new record or as an
 * existing one opened from a LinhaGrid row. The record holds probability, severity, exposure and
 * risk class choices, selected control measures and up to three evidence files. Both constructors
 * set the mode, then run ExecutarConfigInicial and one PopularTela overload, which builds MapSave,
 * the working copy shared by every handler on the page. Child pages report back through events or
 * MessagingCenter messages, and each handler updates MapSave, the labels and the Editado flag.
 * Saving validates MapSave and may first ask for a change justification. It then writes to the
 * local repositories on a background task, or sends a SyncAvaliacaoRisco through SyncService,
 * whose finish and error callbacks store the processed result or restore the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.EvenArgs;
using Callero.Service;
using Xamarin.Forms;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Dependency;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.PCL.Langs;
using Xamarin.Forms.Internals;
using CalleRo.Domain.Entidades.GenericaModalidade;
using Plugin.DeviceInfo;

namespace CalleRo.PCL.Pages.MapeamentoTab
{
    public partial class DetalheMapeamentoPage : ContentPage
    {
        #region Construtores
        /// <summary>
        /// OnSalvarClicado is raised on the main thread after a local save or a successful sync,
        /// with UnidadeSelecionada.Superior as its argument. It runs just before the page
        /// unsubscribes from connectivity changes and pops itself.
        /// </summary>
        public delegate void OnSalvarClicadoDelegate(int UnidadePai);
        public event OnSalvarClicadoDelegate OnSalvarClicado;

        /// <summary>
        /// Set to true by every handler that changes the working copy: pickers, evidence changes,
        /// temporality, mapping fields and controls. Voltar reads it to decide whether to ask
        /// before leaving. Nothing in this class sets it back to false.
        /// </summary>
        public bool Editado { get; set; }
        /// <summary>
        /// Slot number "1", "2" or "3", held as text. It names the evidence that the full-screen
        /// viewer, the change-image button and DeletarEvidencia_Click act on. ExecutarConfigInicial
        /// starts it at "1"; MostrarimgFullScreen and Evidencia_Click update it.
        /// </summary>
        public string PosicaoImagem { get; set; }
        /// <summary>
        /// Marks slot 1 for deletion at the next save. DeletarEvidencia_Click sets it, and
        /// assigning a non-null image through Evidencia_1 clears it. The ExcluirEvidencias methods
        /// turn it into a file removal and a "DELETE" entry. While it is set,
        /// adicionarImagemEvidencias leaves slot 1 empty.
        /// </summary>
        bool ExcluirEv1 = false;
        /// <summary>
        /// Set by adicionarImagemEvidencias when the remote file named for slot 1 is classified as
        /// TipoArquivo.Imagem.
        /// </summary>
        bool IsImage1 = false;
        byte[] _Evidencia_1;
        /// <summary>
        /// Assigning bytes stores a new slot-1 evidence at once. The image is written to the device
        /// under a fresh name, the record's Evidencia1 is pointed at that name, and
        /// MapSave.Evidencias gets a matching pending row. The getter returns only bytes assigned
        /// here; images loaded from a stored record never pass through this property. MapSave and
        /// MapeamentoAtual must already exist, so this is usable only after PopularTela.
        /// </summary>
        public byte[] Evidencia_1
        {
            get { return _Evidencia_1; }
            set
            {
                // The name is a GUID without hyphens (32 hexadecimal characters), an underscore,
                // today's date in yyyy-MM-dd form and ".png". Because of the GUID part, choosing
                // an image twice in a day still yields two distinct files.
                var FileName = Guid.NewGuid().ToString().Replace("-", "") + "_" + DateTime.Today.ToString("yyyy-MM-dd") + ".png";

                // The file is written through the platform IImagem service before the record and
                // the entry list are pointed at the new name.
                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>()
                    .SalvarImagem(value, FileName);

                MapSave.Mapeamento.Evidencia1 = FileName;

                // Drops the first pending row already queued for position 1. As long as rows for
                // this slot are added only through this setter, the list keeps one row per slot
                // instead of growing with each retake.
                MapSave.Evidencias.Remove(MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 1).FirstOrDefault());
                // Tipo 1 marks evidence rows; the Tipo 0 row in the same list is read elsewhere as
                // the change justification. The Mapeamento key falls back to the mobile id while
                // the record has no server id. For example, OIDMapeamento 0 gives
                // MobileID_Mapeamento, and OIDMapeamento 57 gives "57".
                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       Arquivo = value,
                       NomeArquivo = FileName,
                       PosicaoEvidencia = 1,
                       StatusRegistro = StatusRegistro.NovoOuAtualizado,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                // The full-screen image gets the full-size bytes here. The small thumbnail is set
                // separately by Evidencia_Click from a 128×128 resized copy.
                _Evidencia_1 = value;
                imgFull1.Source = value.ByteArrayToImageSource();
                // Only a non-null image cancels a pending deletion of this slot.
                if (value != null)
                {
                    ExcluirEv1 = false;
                }
            }
        }
        bool ExcluirEv2 = false;
        bool IsImage2 = false;
        byte[] _Evidencia_2;
        /// <summary>
        /// Same sequence as Evidencia_1, for slot 2: a new file name and file write, the record
        /// field Evidencia2, replacement of the pending row with PosicaoEvidencia 2, and the
        /// full-screen image imgFull2.
        /// </summary>
        public byte[] Evidencia_2
        {
            get { return _Evidencia_2; }
            set
            {
                var FileName = Guid.NewGuid().ToString().Replace("-", "") + "_" + DateTime.Today.ToString("yyyy-MM-dd") + ".png";

                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>()
                    .SalvarImagem(value, FileName);

                MapSave.Mapeamento.Evidencia2 = FileName;

                MapSave.Evidencias.Remove(MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 2).FirstOrDefault());
                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       Arquivo = value,
                       NomeArquivo = FileName,
                       PosicaoEvidencia = 2,
                       StatusRegistro = StatusRegistro.NovoOuAtualizado,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                _Evidencia_2 = value;
                imgFull2.Source = value.ByteArrayToImageSource();
                if (value != null)
                {
                    ExcluirEv2 = false;
                }
            }
        }
        bool ExcluirEv3 = false;
        bool IsImage3 = false;
        byte[] _Evidencia_3;
        /// <summary>
        /// Same sequence as Evidencia_1, for slot 3, with record field Evidencia3, PosicaoEvidencia
        /// 3 and full-screen image imgFull3.
        /// </summary>
        public byte[] Evidencia_3
        {
            get { return _Evidencia_3; }
            set
            {
                var FileName = Guid.NewGuid().ToString().Replace("-", "") + "_" + DateTime.Today.ToString("yyyy-MM-dd") + ".png";

                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>()
                    .SalvarImagem(value, FileName);

                MapSave.Mapeamento.Evidencia3 = FileName;

                MapSave.Evidencias.Remove(MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 3).FirstOrDefault());
                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       Arquivo = value,
                       NomeArquivo = FileName,
                       PosicaoEvidencia = 3,
                       StatusRegistro = StatusRegistro.NovoOuAtualizado,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                _Evidencia_3 = value;
                imgFull3.Source = value.ByteArrayToImageSource();
                if (value != null)
                {
                    ExcluirEv3 = false;
                }
            }
        }
        /// <summary>
        /// True when the loaded record was not in NovoOuAtualizado status when the page opened.
        /// Together with a server id, it makes SalvarEditar_Click open JustificativaAlteracaoPage
        /// before saving. It stays false for new records.
        /// </summary>
        private bool Justificativa { get; set; }

        /// <summary>
        /// The unit the mapping belongs to. Its hierarchy, description and FatorRiscoPresente fill
        /// the header, and its Superior value is passed to OnSalvarClicado after a save.
        /// </summary>
        private Unidade UnidadeSelecionada { get; set; }
        private ModalidadeAvaliacao ModalidadeRegistro { get; set; }
        /// <summary>
        /// Novo when the page is built from a Unidade, Edicao when built from a LinhaGrid. It
        /// decides which permission the save button needs and which repository write the offline
        /// save performs.
        /// </summary>
        public ModalidadeAvaliacao Modelo { get; set; }
        /// <summary>
        /// The logged user's permission entry for the screen key "ORLAPAAVALIACAO", or null when
        /// the user has none.
        /// </summary>
        private Permissao Permissao { get; set; }

        /// <summary>
        /// Setting it shows or removes the sync popup through MostrarPopUp, so it has to run on the
        /// main thread. The sync callbacks marshal it with Device.BeginInvokeOnMainThread for that
        /// reason.
        /// </summary>
        private bool Sincronizando
        {
            get { return _Sincronizando; }
            set
            {
                _Sincronizando = value;
                MostrarPopUp(value);
            }
        }
        /// <summary>
        /// Current probability choice, announced through OnPropertyChanged for bindings in the page
        /// markup. A gray placeholder object stands for no choice. When the probability variables
        /// are inactive, SalvarEditar_Click treats an OID of 0 here as missing.
        /// </summary>
        public Probabilidade ProbabilidadeMapAtual
        {
            get { return _ProbabilidadeMapAtual; }
            set
            {
                _ProbabilidadeMapAtual = value;
                OnPropertyChanged("ProbabilidadeMapAtual");
            }
        }

        /// <summary>
        /// Current severity choice, with the same placeholder convention as ProbabilidadeMapAtual.
        /// It is checked for OID 0 on save when the severity variables are inactive.
        /// </summary>
        public Severidade SeveridadeMapAtual
        {
            get { return _SeveridadeMapAtual; }
            set
            {
                _SeveridadeMapAtual = value;
                OnPropertyChanged("SeveridadeMapAtual");
            }
        }

        /// <summary>
        /// Current exposure time choice. Exposicao_Click reloads it from the repository before
        /// opening the picker when the record already has a value.
        /// </summary>
        public TemposExposicao ExposicaoMapAtual
        {
            get { return _ExposicaoMapAtual; }
            set
            {
                _ExposicaoMapAtual = value;
                OnPropertyChanged("ExposicaoMapAtual");
            }
        }

        /// <summary>
        /// Current risk class. It is only loaded and displayed here; nothing on this page
        /// recalculates it.
        /// </summary>
        public ClassesRisco RiscoMapAtual
        {
            get { return _RiscoMapAtual; }
            set
            {
                _RiscoMapAtual = value;
                OnPropertyChanged("RiscoMapAtual");
            }
        }

        /// <summary>
        /// The working copy that gets saved: the record, the selected control measures and the
        /// pending evidence and justification rows. It is created only in PopularTela, so code that
        /// runs before that, such as the first connectivity callback from ExecutarConfigInicial,
        /// sees null.
        /// </summary>
        private MapeamentoSalvar MapSave { get; set; }
        /// <summary>
        /// After either PopularTela overload, this refers to the same object as MapSave.Mapeamento.
        /// That is why handlers that assign both in one chained statement write a single record.
        /// </summary>
        private Mapeamento MapeamentoAtual { get; set; }
        /// <summary>
        /// The grid row the page was opened from, or null for a new record. It is handed to
        /// JustificativaAlteracaoPage and used to load existing controls when none are selected
        /// yet.
        /// </summary>
        private LinhaGrid MapeamentoCompleto { get; set; }

        private bool _Sincronizando;
        private Probabilidade _ProbabilidadeMapAtual;
        private Severidade _SeveridadeMapAtual;
        private TemposExposicao _ExposicaoMapAtual;
        private ClassesRisco _RiscoMapAtual;
        /// <summary>
        /// Cleared by CheckarVariaveisAtivas when none of the four probability variables is
        /// enabled. Probability is then picked as a single value, without the variable list page.
        /// </summary>
        public bool VariaveisProbAtivas = true;
        /// <summary>
        /// Cleared when neither severity variable (Consequencia, Abrangencia) is enabled. Severity
        /// is then picked as a single value.
        /// </summary>
        public bool VariaveisSevAtivas = true;
        bool Enable_ { get; set; }
        /// <summary>
        /// Edit-mode switch: true shows the save icon, false the edit icon. With edit permission,
        /// it also sets content opacity (1 or 0.6), enables or disables the content, and shows or
        /// hides the delete and change-image buttons. Without edit permission, it only keeps the
        /// image area enabled so evidence can still be opened. With no permission entry at all,
        /// only the icon changes.
        /// </summary>
        public bool Enable
        {
            get => Enable_;
            set
            {
                OnPropertyChanged("Enable");
                Enable_ = value;
                btnSalvar.Source = value ? "save.png" : "editar.png";
                if (Permissao != null && Permissao.Editar)
                {
                    stkConteudo.Opacity = value ? 1 : .6;
                    stkConteudo.IsEnabled = value;
                    BtnDeletar.IsVisible = value;
                    BtnAlterarImg.IsVisible = value;
                }
                else if (Permissao != null && (!Permissao.Editar))
                {
                    stkImagens.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Guards Voltar against running twice while its confirmation dialog or navigation is still
        /// pending.
        /// </summary>
        bool PodeVoltar = true;




        /// <summary>
        /// New-record mode. UnidadeSelecionada and Modelo are assigned before ExecutarConfigInicial
        /// because it reads both for the header and the permission check. PopularTela then creates
        /// the empty working copy.
        /// </summary>
        public DetalheMapeamentoPage(Unidade Tarefa)
        {
            try
            {
                InitializeComponent();

                UnidadeSelecionada = Tarefa;
                Modelo = ModalidadeAvaliacao.Novo;

                ExecutarConfigInicial();
                PopularTela();
            }
            catch (Exception ex)
            {
                // On failure the error is logged, an alert is shown and the page pops itself.
                // Neither call is awaited, because a constructor cannot await.
                LogAuxiliar.InserirErro(ex, "DetalheMapPage(Unidade)");
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Edit mode from a grid row. The unit is looked up by its server id when the row carries
        /// one other than "0", otherwise by its mobile id, and both lookups pass type 1. For
        /// example, OIDUnidade "42" calls RetornarUnidadePorIDeTipo(42, 1), while "0" or empty uses
        /// MobileUnidade. A non-numeric OIDUnidade makes Convert.ToInt32 throw, which lands in the
        /// catch below.
        /// </summary>
        public DetalheMapeamentoPage(LinhaGrid Linhagrid)
        {
            try
            {
                InitializeComponent();

                UnidadeSelecionada = !string.IsNullOrEmpty(Linhagrid.OIDUnidade) && Linhagrid.OIDUnidade != "0" ?
                    UnidadeRepository.RetornarUnidadePorIDeTipo(Convert.ToInt32(Linhagrid.OIDUnidade), 1) :
                    UnidadeRepository.RetornarUnidadePorMobileETipo(Linhagrid.MobileUnidade, 1);


                MapeamentoCompleto = Linhagrid;
                Modelo = ModalidadeAvaliacao.Edicao;
                ExecutarConfigInicial();
                PopularTela(Linhagrid);
                // The thumbnails are loaded again here, because the call made from
                // ExecutarConfigInicial runs before PopularTela has created MapSave.
                adicionarImagemEvidencias();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapPage(LinhaGrid)");
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                Navigation.PopAsync();
            }

        }


        #endregion

        #region Configurações

        private void ExecutarConfigInicial()
        {
            try
            {
                // Picks the first permission entry whose Tela equals "ORLAPAAVALIACAO". A null
                // permission list gives null, which later hides the save button.
                Permissao = App.UsuarioLogado.Permissoes != null ? App.UsuarioLogado.Permissoes.Where(x => x.Tela == "ORLAPAAVALIACAO").FirstOrDefault() : null;

                // The save button stays visible only when the permission matches the mode. For
                // example, Edicao needs Editar and Novo needs Criar, so a user with Criar but not
                // Editar can add records but not change opened ones.
                if (Permissao == null || (Modelo == ModalidadeAvaliacao.Edicao && !Permissao.Editar) || (Modelo == ModalidadeAvaliacao.Novo && !Permissao.Criar))
                {
                    btnSalvar.IsVisible = false;
                }

                lblHierarquia.Text = UnidadeSelecionada.RetornarHierarquia();
                lblTarefa.Text = UnidadeSelecionada.Descricao;
                // "N1" gives one decimal place in the current culture, so 1.25 shows as 1.3 (or
                // 1,3). Values above 1 turn red: 1.0 stays black and 1.1 is red.
                lblRisco.Text = UnidadeSelecionada.FatorRiscoPresente.ToString("N1");
                lblRisco.TextColor = UnidadeSelecionada.FatorRiscoPresente > 1 ? Color.Red : Color.Black;
                Sincronizando = false;
                absFull.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
                stackPopUpFrame.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
                // The subscription keeps thumbnails and the connectivity icon in step with the
                // network. Every path that leaves the page or starts a sync removes it, and the
                // sync error handlers add it back.
                App.InternetAlteradaStatus += App_InternetAlteradaStatus;
                InternetAuxiliar.CheckarConexao();

                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                NavigationPage.SetBackButtonTitle(this, "");

                // Starts the selected evidence slot at "1", so the change-image button targets
                // slot 1 until another slot is opened.
                PosicaoImagem = "1";

                // Called directly once so the connectivity icon matches App.Internet immediately
                // instead of waiting for the first change event.
                App_InternetAlteradaStatus(App.Internet);

                // Runs last because it subscribes to the picker messages, whose handlers write
                // into MapSave.
                CheckarVariaveisAtivas();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: ExecutarConfigInicial");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Reads the variable configuration to decide how probability, severity and exposure are
        /// chosen. It also registers the three MessagingCenter handlers through which single-value
        /// pickers return their choice.
        /// </summary>
        private void CheckarVariaveisAtivas()
        {
            try
            {
                var Variavel = VariaveisRepository.Get();
                // Probability counts as inactive only when all four of its variables are off. One
                // enabled variable keeps the list-based picker.
                if (!Variavel.Exposicao && !Variavel.PessoaExposta && !Variavel.ConscienciaPerigo && !Variavel.EficaciaControle)
                {
                    VariaveisProbAtivas = false;
                }

                if (!Variavel.Consequencia && !Variavel.Abrangencia)
                {
                    VariaveisSevAtivas = false;
                }

                // The exposure row is shown when exposure is not a probability variable but is
                // configured to appear on screen on its own.
                if (!Variavel.Exposicao && Variavel.ExposicaoTela)
                {
                    stkExposicao.IsVisible = true;
                }

                // The subscriber is the shared App.Mensageira object, not this page. Unsubscribing
                // first leaves exactly one handler per message, belonging to the most recently
                // created page, instead of stacking one per page ever opened.
                MessagingCenter.Unsubscribe<CalleRo.PCL.Pages.TESTES.Mensageira, Probabilidade>(App.Mensageira, "ProbSelecionado");
                // Probability chosen in single-value mode arrives here. AtualizarProbabilidade
                // stores it and pops the picker page.
                MessagingCenter.Subscribe<CalleRo.PCL.Pages.TESTES.Mensageira, Probabilidade>(App.Mensageira, "ProbSelecionado", (sender, prob) =>
                {
                    try
                    {
                        AtualizarProbabilidade(prob);
                    }
                    catch (Exception ex)
                    {
                        LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: CheckarVariaveisAtivas, segundo try");
                        loadingGrid.IsVisible = false;
                    }
                });

                MessagingCenter.Unsubscribe<CalleRo.PCL.Pages.TESTES.Mensageira, Severidade>(App.Mensageira, "SevSelecionado");
                MessagingCenter.Subscribe<CalleRo.PCL.Pages.TESTES.Mensageira, Severidade>(App.Mensageira, "SevSelecionado", (sender, sev) =>
                {
                    try
                    {
                        AtualizarSeveridade(sev);
                    }
                    catch (Exception ex)
                    {
                        LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: CheckarVariaveisAtivas, terceiro try");
                        loadingGrid.IsVisible = false;
                    }
                });

                // Exposure time chosen on the picker arrives through this message and is applied
                // by AtualizarExposicao.
                MessagingCenter.Unsubscribe<CalleRo.PCL.Pages.TESTES.Mensageira, TemposExposicao>(App.Mensageira, "ExposicaoSelecionada");
                MessagingCenter.Subscribe<CalleRo.PCL.Pages.TESTES.Mensageira, TemposExposicao>(App.Mensageira, "ExposicaoSelecionada", (sender, expo) =>
                {
                    try
                    {
                        AtualizarExposicao(expo);
                    }
                    catch (Exception ex)
                    {
                        LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: CheckarVariaveisAtivas, terceiro try");
                        loadingGrid.IsVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: CheckarVariaveisAtivas, primeiro try");
                loadingGrid.IsVisible = false;
            }
        }

        #endregion

        #region Popular Telas
        /// <summary>
        /// New-record setup: an empty working copy with fresh mobile ids, gray placeholders for
        /// every choice, and temporality 1 preselected.
        /// </summary>
        private void PopularTela()
        {
            try
            {
                // New records open directly in edit mode.
                Enable = true;
                MapSave = new MapeamentoSalvar();
                // MapeamentoAtual is pointed at the same object as MapSave.Mapeamento, so both
                // names are kept in step by every later handler.
                MapeamentoAtual = MapSave.Mapeamento;
                // Both mobile ids are generated up front. Evidence rows and control measures can
                // then refer to the record before it has any server id.
                MapSave.Mapeamento.MobileID_Avaliacao = Guid.NewGuid().ToString();
                MapSave.Mapeamento.MobileID_Mapeamento = Guid.NewGuid().ToString();
                MapSave.Mapeamento.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                SeveridadeMapAtual = new Severidade { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };
                ProbabilidadeMapAtual = new Probabilidade { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };
                ExposicaoMapAtual = new TemposExposicao { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };
                RiscoMapAtual = new ClassesRisco { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };
                lblProbabilidade.Text = "--";
                lblSeveridade.Text = "--";
                lblClasseRisco.Text = "--";
                lblExposicao.Text = "--";
                lblRisco.TextColor = UnidadeSelecionada.FatorRiscoPresente > 1 ? Color.Red : Color.Black;

                var Tempo = TemporalidadeRepository.Get().Where(X => X.OID == 1).FirstOrDefault();

                LBLTempo.Text = Tempo != null ? Tempo.Descricao : "";
                LBLTempo.ClassId = Tempo != null ? Tempo.OID.ToString() : "1";

                // Background color by temporality OID: light green (8FFF8F) for 0, light gray
                // (CFCFCF) for 1 and light blue (94C9FF) for any other value. Temporalidade_Tapped
                // uses the same mapping.
                frmTemporalidade.BackgroundColor = Tempo.OID == 0 ? Color.FromHex("8FFF8F") : Tempo.OID == 1 ? Color.FromHex("CFCFCF") : Color.FromHex("94C9FF");

                MapSave.Mapeamento.Temporalidade = Tempo.OID;

                // The warnings are applied after the defaults, so a blank new record shows its
                // missing-field markers right away.
                AplicarErroCampoMapeamento();
                AplicarAvisoProbabilidadeSeveridade();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: PopularTela()");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Existing-record setup. It loads the record by server or mobile ids, captures whether a
        /// justification will be needed, then fills labels from the repositories. The list of
        /// control measures is built on a background task.
        /// </summary>
        private void PopularTela(LinhaGrid Linhagrid)
        {
            try
            {
                // Existing records open in view mode. The first press of the save/edit button
                // switches to edit mode (see the end of SalvarEditar_Click).
                Enable = false;
                MapSave = new MapeamentoSalvar();
                // The repository picks the record from either the server ids or the mobile ids of
                // the row. Whatever it returns becomes both MapeamentoAtual and
                // MapSave.Mapeamento.
                MapeamentoAtual = MapeamentoRepository.GetMapeamentoPorMobileID_Ou_OID(
                    Linhagrid.OIDMapeamento,
                    Linhagrid.OIDAvaliacao,
                    Linhagrid.MobileMapeamento,
                    Linhagrid.MobileAvaliacao);

                MapSave.Mapeamento = MapeamentoAtual;

                // This has to be read before the status is overwritten with NovoOuAtualizado a few
                // lines below; otherwise every opened record would look unsynced and never ask for
                // a justification.
                Justificativa = MapeamentoAtual.StatusRegistro != StatusRegistro.NovoOuAtualizado;

                // Records that came from the server may lack mobile ids. Missing ones are filled
                // with new GUIDs so evidence rows and controls always have a key to point at.
                MapSave.Mapeamento.MobileID_Avaliacao = string.IsNullOrEmpty(MapSave.Mapeamento.MobileID_Avaliacao) ? Guid.NewGuid().ToString() : MapSave.Mapeamento.MobileID_Avaliacao;
                MapSave.Mapeamento.MobileID_Mapeamento = string.IsNullOrEmpty(MapSave.Mapeamento.MobileID_Mapeamento) ? Guid.NewGuid().ToString() : MapSave.Mapeamento.MobileID_Mapeamento;

                MapSave.ControlesSelecionados = MedidaControleRepository.GetMedidaControleParaControleMapPage(Linhagrid.OIDAvaliacao, Linhagrid.MobileAvaliacao);
                MapSave.Mapeamento.StatusRegistro = StatusRegistro.NovoOuAtualizado;

                lblEventoIndesejado.Text = Linhagrid.DescricaoEventoIndesejado;
                lblCondicaoPerigosa.Text = Linhagrid.DescricaoCondicaoPerigosa;

                // A positive id is resolved through the matching repository; 0 or less keeps the
                // gray placeholder. The same rule applies to probability, risk class and exposure
                // below.
                SeveridadeMapAtual = MapSave.Mapeamento.Severidade > 0
                    ? SeveridadeRepository.GetById(MapeamentoAtual.Severidade)
                    : new Severidade { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };

                ProbabilidadeMapAtual = MapSave.Mapeamento.Probabilidade > 0
                    ? ProbabilidadeRepository.GetById(MapeamentoAtual.Probabilidade)
                    : new Probabilidade { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };

                RiscoMapAtual = MapSave.Mapeamento.ClasseRisco > 0
                    ? ClassesRiscoRepository.GetById(MapeamentoAtual.ClasseRisco)
                    : new ClassesRisco { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };

                ExposicaoMapAtual = MapSave.Mapeamento.TempoExposicao > 0
                    ? TemposExposicaoRepository.GetByOID(MapSave.Mapeamento.TempoExposicao)
                    : new TemposExposicao() { CorFundo = "#DBDBDB", CorTexto = "#FFFFFF" };

                // A stored id of 0 shows "--" instead of a description, matching what the
                // new-record setup displays.
                lblProbabilidade.Text = MapSave.Mapeamento.Probabilidade == 0 ? "--" : ProbabilidadeMapAtual.Descricao;
                lblSeveridade.Text = MapSave.Mapeamento.Severidade == 0 ? "--" : SeveridadeMapAtual.Descricao;
                lblClasseRisco.Text = MapSave.Mapeamento.ClasseRisco == 0 ? "--" : RiscoMapAtual.Descricao;
                lblExposicao.Text = MapSave.Mapeamento.TempoExposicao == 0 ? "--" : ExposicaoMapAtual.Descricao;

                lblCircunstancia.Text = "[" + Linhagrid.CircunstanciasCondicaoPerigosa + "]";

                lblLesaoDano.Text = "[" + Linhagrid.DescricaoLesoesDano + "]";

                // The stored temporality must exist in the repository. When it does not, the label
                // falls back, but Tempo.OID below throws and the catch logs it.
                var Tempo = TemporalidadeRepository.Get().Where(X => X.OID == MapeamentoAtual.Temporalidade).FirstOrDefault();


                LBLTempo.Text = Tempo != null ? Tempo.Descricao : "";
                LBLTempo.ClassId = Tempo != null ? Tempo.OID.ToString() : "0";
                MapeamentoAtual.Temporalidade = MapSave.Mapeamento.Temporalidade = Tempo.OID;

                frmTemporalidade.BackgroundColor = MapeamentoAtual.Temporalidade == 0 ? Color.FromHex("8FFF8F") : MapeamentoAtual.Temporalidade == 1 ? Color.FromHex("CFCFCF") : Color.FromHex("94C9FF");

                // Control measures, controls and qualities are read off the main thread.
                // AdicionarControleSTKControles marshals each label onto the main thread, and the
                // warnings follow through BeginInvokeOnMainThread.
                Task.Run(() =>
                {
                    try
                    {
                        var Medidas = MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(Linhagrid.OIDAvaliacao, Linhagrid.MobileAvaliacao);
                        var Controles = ControleRepository.GetControlesSELSAVIO();
                        var Qualidades = QualidadeControleRepository.Get();
                        foreach (var item in Medidas)
                        {
                            AdicionarControleSTKControles(Controles, Qualidades, item);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                AplicarErroCampoMapeamento();
                                AplicarAvisoProbabilidadeSeveridade();
                            }
                            catch (Exception ex)
                            {
                                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: PopularTela(LinhaGrid), terceiro");
                                loadingGrid.IsVisible = false;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: PopularTela(LinhaGrid), segundo");
                        loadingGrid.IsVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: PopularTela(LinhaGrid), primeiro");
                loadingGrid.IsVisible = false;
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Acts as both the edit toggle and the save button. In view mode the body is skipped and
        /// the last line switches the page to edit mode. In edit mode it validates, stamps the
        /// child rows and then saves, possibly after asking for a justification.
        /// </summary>
        private void SalvarEditar_Click(object sender, EventArgs e)
        {
            if (Enable && MapSave.Mapeamento != null)
            {
                // The auxiliary check covers the mapping fields. The two checks below add the
                // single-value cases, where an OID of 0 means nothing was picked.
                var ErroPreenchimento = MapeamentoAuxiliar.VerificarRegistroErros(MapSave);

                if (!VariaveisProbAtivas && ProbabilidadeMapAtual.OID == 0)
                {
                    ErroPreenchimento = true;
                }

                if (!VariaveisSevAtivas && SeveridadeMapAtual.OID == 0)
                {
                    ErroPreenchimento = true;
                }

                // Control rows are linked to the evaluation by server id when it is positive,
                // otherwise by mobile id. For example, OIDAvaliacao 12 gives "12", and 0 gives
                // MobileID_Avaliacao. They are marked for upload with the current user.
                if (MapSave.ControlesSelecionados != null)
                {
                    MapSave.ControlesSelecionados.ForEach(x =>
                    {

                        x.Avaliacao = MapSave.Mapeamento.OIDAvaliacao > 0 ? MapSave.Mapeamento.OIDAvaliacao.ToString() : MapSave.Mapeamento.MobileID_Avaliacao;
                        x.SYNC_DATE = DateTime.UtcNow.ToUniversalTime();
                        x.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                        x.UsuarioAlteracao = App.UsuarioLogado.UserName;
                    });
                }

                // Only evidence rows (Tipo 1) get the mapping key refreshed here. The
                // justification row (Tipo 0) is left as created.
                if (MapSave.Evidencias != null)
                {
                    MapSave.Evidencias.Where(Y => Y.Tipo == 1).ToList().ForEach(x =>
                    {
                        x.Mapeamento = MapSave.Mapeamento.OIDMapeamento > 0 ? MapSave.Mapeamento.OIDMapeamento.ToString() : MapSave.Mapeamento.MobileID_Mapeamento;
                    });
                }

                // The stamping above has already run when validation fails, so the child rows keep
                // their new dates and status even though nothing is saved yet.
                if (ErroPreenchimento)
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MsgErroObjetoIncompleto"), LangHelperPCL.GetText("BotaoAlerta"));
                    return;
                }

                MapSave.Mapeamento.SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime();
                MapSave.Mapeamento.SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime();
                MapSave.Mapeamento.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
                MapSave.Mapeamento.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;

                // A justification is requested only for a record already known to the server
                // (OIDMapeamento > 0) whose status was not NovoOuAtualizado on opening.
                // JustificativaPage_BotaoSalvarClicado then performs the save.
                if (MapSave.Mapeamento.OIDMapeamento > 0 && MapeamentoAtual != null && Justificativa)
                {
                    var Pg = new JustificativaAlteracaoPage(MapeamentoCompleto);
                    Pg.BotaoSalvarClicado += JustificativaPage_BotaoSalvarClicado;
                    Navigation.PushAsync(Pg);
                }
                else
                {
                    // App.Internet selects the path: offline writes locally with NovoOuAtualizado
                    // status for a later sync, while online sends the record through SyncService
                    // right away.
                    if (!App.Internet)
                    {
                        SalvarMapeamentoSemInternet();
                    }
                    else
                    {
                        SalvarMapeamentoComInternet();
                    }
                }
            }
            // The expression is true whatever Enable was, so the page is in edit mode after any
            // click. The setter also refreshes the save icon and the enabled state of the content.
            Enable = !Enable || Enable;
        }

        /// <summary>
        /// Opens MapeamentoPage to edit the mapping fields. Its SalvarClicado event copies the
        /// results back through MapeamentoPage_SalvarClicado.
        /// </summary>
        private async void EditarMapeamento_Tapped(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            // The short delay lets the loading overlay render before the next page is built.
            // OnDisappearing hides the overlay again once the new page covers this one.
            await Task.Delay(200);

            try
            {
                var Pg = MapeamentoAtual != null
                    ? new MapeamentoPage(MapeamentoAtual, UnidadeSelecionada)
                    : new MapeamentoPage(UnidadeSelecionada);


                Pg.SalvarClicado += MapeamentoPage_SalvarClicado;
                await Navigation.PushAsync(Pg);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Copies the fields edited on MapeamentoPage into both MapeamentoAtual and the working
        /// copy, marks the page as edited, and refreshes descriptions, the controls list and the
        /// missing-field warning.
        /// </summary>
        private void MapeamentoPage_SalvarClicado(Mapeamento Mapeamento)
        {
            // When MapeamentoAtual is null it is replaced by a new object, which no longer refers
            // to MapSave.Mapeamento. After that, the chained assignments below write two separate
            // records.
            MapeamentoAtual = MapeamentoAtual == null ? new Mapeamento() : MapeamentoAtual;
            Editado = true;
            MapeamentoAtual.Ambiente = MapSave.Mapeamento.Ambiente = Mapeamento.Ambiente;
            MapeamentoAtual.CondicoesOperacao = MapSave.Mapeamento.CondicoesOperacao = Mapeamento.CondicoesOperacao;
            MapeamentoAtual.Incidencia = MapSave.Mapeamento.Incidencia = Mapeamento.Incidencia;
            MapeamentoAtual.Energia = MapSave.Mapeamento.Energia = Mapeamento.Energia;
            MapeamentoAtual.CondicaoPerigosa = MapSave.Mapeamento.CondicaoPerigosa = Mapeamento.CondicaoPerigosa;
            MapeamentoAtual.Circunstancias = MapSave.Mapeamento.Circunstancias = Mapeamento.Circunstancias;
            MapeamentoAtual.OrigemPerigo = MapSave.Mapeamento.OrigemPerigo = Mapeamento.OrigemPerigo;
            MapeamentoAtual.TipoExposicao = MapSave.Mapeamento.TipoExposicao = Mapeamento.TipoExposicao;
            MapeamentoAtual.EventoIndesejado = MapSave.Mapeamento.EventoIndesejado = Mapeamento.EventoIndesejado;
            MapeamentoAtual.LesaoDano = MapSave.Mapeamento.LesaoDano = Mapeamento.LesaoDano;
            MapeamentoAtual.SYNC_DATE_Mapeamento = MapSave.Mapeamento.SYNC_DATE_Mapeamento = Mapeamento.SYNC_DATE_Mapeamento;
            MapeamentoAtual.SYNC_DATE_Avaliacao = MapSave.Mapeamento.SYNC_DATE_Avaliacao = Mapeamento.SYNC_DATE_Avaliacao;
            MapeamentoAtual.Unidade = MapSave.Mapeamento.Unidade = Mapeamento.Unidade;
            MapeamentoAtual.UsuarioAlteracao_Avaliacao = MapSave.Mapeamento.UsuarioAlteracao_Avaliacao = App.UsuarioLogado.UserName;
            MapeamentoAtual.UsuarioAlteracao_Mapeamento = MapSave.Mapeamento.UsuarioAlteracao_Mapeamento = App.UsuarioLogado.UserName;

            AlterarDescricaoCampos();
            AplicarErroCampoMapeamento();
        }

        /// <summary>
        /// Opens ControleMapPage either with the controls already chosen on this page or, when
        /// there are none, with the evaluation ids from the grid row. A new record passes 0 and an
        /// empty mobile id.
        /// </summary>
        private async void EditarControles_Tapped(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            await Task.Delay(200);

            ControleMapPage Pg;

            if (MapSave.ControlesSelecionados.Count > 0)
            {
                Pg = new ControleMapPage(MapSave.ControlesSelecionados);
            }
            else
            {
                Pg = MapeamentoCompleto != null ?
                    new ControleMapPage(MapeamentoCompleto.OIDAvaliacao, MapeamentoCompleto.MobileAvaliacao) :
                    new ControleMapPage(0, "");
            }

            Pg.SalvarClicado += ControlePage_SalvarClicado;

            await Navigation.PushAsync(Pg);
        }

        /// <summary>
        /// Replaces the selected control measures with what the controls page returned and rebuilds
        /// the labels from them.
        /// </summary>
        private void ControlePage_SalvarClicado(List<MedidaControle> MedidaControles)
        {
            MapSave.ControlesSelecionados = MedidaControles;
            Editado = true;
            AlterarDescricaoCampos();
        }

        /// <summary>
        /// With probability variables active, a list page for the variables is opened and its
        /// result comes back through Page_ConcluidoClicado. Otherwise a single-value page is opened
        /// without a ConcluidoClicado handler, and its choice comes back through the
        /// "ProbSelecionado" message subscribed in CheckarVariaveisAtivas.
        /// </summary>
        private void Probabilidade_Click(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            // The picker page is built on a worker thread, and only the push, which touches
            // navigation, is sent to the main thread.
            Task.Run(() =>
            {
                if (VariaveisProbAtivas)
                {

                    var Page = new ComboVariaveisAvaliacao(
                       MapeamentoAuxiliar.RetornarListaProbabilidade(MapSave.Mapeamento),
                       LangHelperPCL.GetText("header_ListaMapeamento_TituloProbabilidade")
                   );

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page.ConcluidoClicado += Page_ConcluidoClicado;
                        Navigation.PushAsync(Page);
                    });
                }
                else
                {
                    var Page = new ComboVariaveisAvaliacao(ProbabilidadeMapAtual);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(Page);
                    });
                }
            });

        }

        /// <summary>
        /// Mirrors Probabilidade_Click for severity. With severity variables active, the list page
        /// reports through Page_ConcluidoClicado; otherwise the single-value page reports through
        /// the "SevSelecionado" message.
        /// </summary>
        private void Severidade_Click(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            Task.Run(() =>
            {
                if (VariaveisSevAtivas)
                {

                    var Page = new ComboVariaveisAvaliacao(
                       MapeamentoAuxiliar.RetornarListaSeveridade(MapSave.Mapeamento),
                       LangHelperPCL.GetText("header_ListaMapeamento_TituloSeveridade")
                   );

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page.ConcluidoClicado += Page_ConcluidoClicado;
                        Navigation.PushAsync(Page);
                    });
                }
                else
                {
                    var Page = new ComboVariaveisAvaliacao(SeveridadeMapAtual);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(Page);
                    });
                }
            });
        }

        /// <summary>
        /// Opens the exposure picker. It is refreshed from the repository when the record already
        /// holds a value, so the picker starts from the stored choice. The picker can report back
        /// both through ConcluidoClicado and through the "ExposicaoSelecionada" message.
        /// </summary>
        private void Exposicao_Click(object sender, EventArgs e)
        {
            try
            {
                loadingGrid.IsVisible = true;

                // The try around this call covers only starting the task. Exceptions thrown inside
                // the task are not caught by it.
                Task.Run(() =>
                {
                    if (MapSave.Mapeamento.TempoExposicao != 0)
                    {
                        ExposicaoMapAtual = TemposExposicaoRepository.GetByOID(MapSave.Mapeamento.TempoExposicao);
                    }

                    var Page = new ComboVariaveisAvaliacao(ExposicaoMapAtual);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page.ConcluidoClicado += Page_ConcluidoClicado;
                        Navigation.PushAsync(Page);
                    });

                });
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapPage (Exposicao_Click)");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Cycles the temporality on each tap and stores the new value on the record.
        /// </summary>
        private void Temporalidade_Tapped(object sender, EventArgs e)
        {
            if (MapeamentoAtual == null)
            {
                MapeamentoAtual = new Mapeamento();
            }

            var Temporalidades = TemporalidadeRepository.Get();

            // The next OID is taken from the label's ClassId: "0" gives 1, "1" gives 2, and any
            // other value gives 0. So repeated taps go 0, 1, 2, 0. The target temporality must
            // exist in the repository, otherwise Retorno is null.
            var ProxTemporalidade = LBLTempo.ClassId == "0" ? 1 : LBLTempo.ClassId == "1" ? 2 : 0;

            var Retorno = Temporalidades.Where(X => X.OID == ProxTemporalidade).FirstOrDefault();

            LBLTempo.ClassId = "" + Retorno.OID;

            LBLTempo.Text = Retorno.Descricao;

            frmTemporalidade.BackgroundColor = Retorno.OID == 0 ? Color.FromHex("8FFF8F") : Retorno.OID == 1 ? Color.FromHex("CFCFCF") : Color.FromHex("94C9FF");

            // Both names refer to the same record after PopularTela. The chained assignment keeps
            // them equal even when MapeamentoAtual was newly created above.
            MapeamentoAtual.Temporalidade = MapSave.Mapeamento.Temporalidade = ProxTemporalidade;

            Editado = true;

            frmTemporalidade.BackgroundColor = Retorno.OID == 0 ? Color.FromHex("8FFF8F") : Retorno.OID == 1 ? Color.FromHex("CFCFCF") : Color.FromHex("94C9FF");
        }

        /// <summary>
        /// Runs when the user confirms the change justification. The justification row is added to
        /// the pending list, stored locally, and its id is copied onto the record; then the normal
        /// online or offline save runs.
        /// </summary>
        private void JustificativaPage_BotaoSalvarClicado(object sender, JustificativaEventArgs e)
        {
            MapSave.Evidencias.Add(e.Justificativa);
            if (e.Justificativa.JustificativaAlteracaoId != null)
            {
                MapSave.Mapeamento.MobileID_JustificativaAvaliacao = e.Justificativa.JustificativaAlteracaoId;
                MapSave.Mapeamento.MobileID_JustificativaMapeamento = e.Justificativa.JustificativaAlteracaoId;
            }

            // The first Tipo 0 row is the justification just added, unless an earlier one is still
            // in the list. Service_SyncError removes it after a failed sync so that a retry does
            // not find the old row.
            var JustificativaAvaliacao = MapSave.Evidencias.Where(x => x.Tipo == 0).FirstOrDefault();

            SalvarJustificativa(JustificativaAvaliacao);

            if (!App.Internet)
            {
                SalvarMapeamentoSemInternet();
            }
            else
            {
                SalvarMapeamentoComInternet();
            }
        }

        /// <summary>
        /// Applies the result of the variable list page. Each entry is matched by OIDVariavel: 1
        /// Abrangencia, 2 Consequencia, 3 TempoExposicao, 4 PessoaExposta, 5 ConscienciaPerigo.
        /// </summary>
        private void Page_ConcluidoClicado(List<VariavelOpcaoAvaliacao> Lista)
        {
            MapeamentoAtual = MapeamentoAtual == null ? new Mapeamento() : MapeamentoAtual;

            var Abrangencia = Lista.Where(X => X.OIDVariavel == 1).FirstOrDefault();
            var Consequencia = Lista.Where(X => X.OIDVariavel == 2).FirstOrDefault();
            var TempoExposicao = Lista.Where(X => X.OIDVariavel == 3).FirstOrDefault();
            var PessoaExposta = Lista.Where(X => X.OIDVariavel == 4).FirstOrDefault();
            var ConscienciaDoPerigo = Lista.Where(X => X.OIDVariavel == 5).FirstOrDefault();

            // A variable missing from the list keeps its previous value. For example, a list
            // holding only {OIDVariavel 2, OIDOpcao 3} sets Consequencia to 3 and leaves the other
            // four unchanged.
            MapSave.Mapeamento.Abrangencia = MapeamentoAtual.Abrangencia = Abrangencia != null ? Abrangencia.OIDOpcao : MapeamentoAtual.Abrangencia;
            MapSave.Mapeamento.Consequencia = MapeamentoAtual.Consequencia = Consequencia != null ? Consequencia.OIDOpcao : MapeamentoAtual.Consequencia;
            MapSave.Mapeamento.TempoExposicao = MapeamentoAtual.TempoExposicao = TempoExposicao != null ? TempoExposicao.OIDOpcao : MapeamentoAtual.TempoExposicao;
            MapSave.Mapeamento.PessoaExposta = MapeamentoAtual.PessoaExposta = PessoaExposta != null ? PessoaExposta.OIDOpcao : MapeamentoAtual.PessoaExposta;
            MapSave.Mapeamento.ConscienciaPerigo = MapeamentoAtual.ConscienciaPerigo = ConscienciaDoPerigo != null ? ConscienciaDoPerigo.OIDOpcao : MapeamentoAtual.ConscienciaPerigo;

            Editado = true;

            AplicarAvisoProbabilidadeSeveridade();
        }

        #endregion

        #region SalvarNoBanco Online/Offline

        /// <summary>
        /// Inserts the justification, then reads back the last stored row to get the MobileID the
        /// repository assigned. It relies on the inserted row being last in Get(). Both
        /// justification links on the record get that id.
        /// </summary>
        private void SalvarJustificativa(JustificativaAlteracao Justificativa)
        {
            JustificativaAlteracaoRepository.Insert(Justificativa);
            Justificativa = JustificativaAlteracaoRepository.Get().LastOrDefault();
            var MobileID = Justificativa.MobileID;
            MapSave.Mapeamento.MobileID_JustificativaAvaliacao = MobileID;
            MapSave.Mapeamento.MobileID_JustificativaMapeamento = MobileID;
        }

        /// <summary>
        /// Local save. On a worker thread it applies pending deletions, writes the record, control
        /// measures and new evidence rows, then returns to the main thread to notify listeners and
        /// pop the page.
        /// </summary>
        public void SalvarMapeamentoSemInternet()
        {
            loadingGrid.IsVisible = true;

            Task.Run(()
                        =>
            {
                // Deletions run first so that their "DELETE" rows and the cleared file names are
                // part of what is written below.
                ExcluirEvidenciasParaSaveOffline();
                // A new record without a server id is inserted. An edited record is updated by
                // server id when it has one, otherwise by mobile id. A Novo record that somehow
                // has a positive OID matches no branch and is not written.
                if (MapSave.Mapeamento.OIDMapeamento <= 0 && Modelo == ModalidadeAvaliacao.Novo)
                {
                    MapeamentoRepository.Insert(MapSave.Mapeamento);
                }
                else if (Modelo == ModalidadeAvaliacao.Edicao && MapSave.Mapeamento.OIDMapeamento > 0)
                {
                    MapeamentoRepository.AlterarComOID(MapSave.Mapeamento, StatusRegistro.NovoOuAtualizado);
                }
                else if (Modelo == ModalidadeAvaliacao.Edicao && !string.IsNullOrEmpty(MapSave.Mapeamento.MobileID_Mapeamento))
                {
                    MapeamentoRepository.AlterarComMobileIDMapeamento(MapSave.Mapeamento, StatusRegistro.NovoOuAtualizado);
                }

                MedidaControleRepository.InsertOrUpdateMedidasControles(MapSave.ControlesSelecionados);
                // The change justification is stored already (SalvarJustificativa); only rows not yet stored are inserted.
                JustificativaAlteracaoRepository.InsertAll(MapSave.Evidencias.Where(x => x.JustificativaAlteracaoId == 0).ToList());
                // Navigation and the event must run on the main thread. The connectivity
                // subscription is removed before popping so the closed page stops reacting to
                // network changes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnSalvarClicado?.Invoke(UnidadeSelecionada.Superior);
                    App.InternetAlteradaStatus -= App_InternetAlteradaStatus;
                    Navigation.PopAsync();
                });
            });
        }

        /// <summary>
        /// Online save. The sync payload is built on the main thread, the popup is shown through
        /// Sincronizando, and the upload runs on a worker thread. The outcome arrives at
        /// Service_SyncFininshed or Service_SyncError.
        /// </summary>
        public void SalvarMapeamentoComInternet()
        {
            Sincronizando = true;

            SyncAvaliacaoRisco SyncAvaliacao = RetornarSyncAvaliacao();

            // Connectivity changes are ignored while the sync runs. Both callbacks re-subscribe
            // when the page stays open.
            App.InternetAlteradaStatus -= App_InternetAlteradaStatus;

            Task.Run(() =>
            {
                // Pending deletions become "DELETE" rows that are appended to the payload's
                // justification list, so the server learns which slots were emptied.
                var ListaJustAlteracao = ExcluirEvidenciasParaSaveOnline();

                if (ListaJustAlteracao.Count > 0)
                {
                    SyncAvaliacao.Justificativas.AddRange(ListaJustAlteracao);
                }

                // A new SyncService is created per save, and both callbacks are attached before
                // SincronismoIndividual starts.
                SyncService SincronismoService = new SyncService();
                SincronismoService.SyncIndividualFinish += Service_SyncFininshed;
                SincronismoService.SyncIndividualErro += Service_SyncError;
                SincronismoService.SincronismoIndividual(SyncAvaliacao);

            });
        }

        /// <summary>
        /// Turns each slot flagged for deletion into offline changes. A local file (a name without
        /// "HTTP" in any case) is deleted and its pending row removed. A "DELETE" row for the slot
        /// is added whether the file was local or remote, and the record's file name is cleared.
        /// </summary>
        private void ExcluirEvidenciasParaSaveOffline()
        {
            if (ExcluirEv1)
            {
                // Remote evidence has no local file to delete. For those names only the "DELETE"
                // row and the cleared name reach the database.
                if (!MapSave.Mapeamento.Evidencia1.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia1);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 1).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }

                // For slot 1 the evaluation key falls back to the mobile id when OIDAvaliacao is
                // 0; slots 2 and 3 below use OIDAvaliacao as text in every case.
                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 1,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao == 0 ? MapeamentoAtual.MobileID_Avaliacao : MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                // Clearing the name keeps the saved record from pointing at a file that was just
                // removed.
                MapSave.Mapeamento.Evidencia1 = string.Empty;
            }

            if (ExcluirEv2)
            {
                if (!MapSave.Mapeamento.Evidencia2.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia2);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 2).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }


                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 2,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                MapSave.Mapeamento.Evidencia2 = string.Empty;
            }

            if (ExcluirEv3)
            {
                if (!MapSave.Mapeamento.Evidencia3.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia3);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 3).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }
                MapSave.Evidencias.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 3,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                MapSave.Mapeamento.Evidencia3 = string.Empty;
            }
        }

        /// <summary>
        /// Same per-slot steps as the offline version, but the "DELETE" rows are returned in a new
        /// list instead of being added to MapSave.Evidencias. SalvarMapeamentoComInternet appends
        /// them to the sync payload.
        /// </summary>
        private List<JustificativaAlteracao> ExcluirEvidenciasParaSaveOnline()
        {
            var Lista = new List<JustificativaAlteracao>();

            if (ExcluirEv1)
            {
                if (!MapSave.Mapeamento.Evidencia1.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia1);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 1).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }
                Lista.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 1,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao == 0 ? MapeamentoAtual.MobileID_Avaliacao : MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                MapSave.Mapeamento.Evidencia1 = string.Empty;
            }

            if (ExcluirEv2)
            {
                if (!MapSave.Mapeamento.Evidencia2.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia2);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 2).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }
                Lista.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 2,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                MapSave.Mapeamento.Evidencia2 = string.Empty;
            }

            if (ExcluirEv3)
            {
                if (!MapSave.Mapeamento.Evidencia3.ToUpper().Contains("HTTP"))
                {
                    DependencyService.Get<IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia3);
                    var j = MapSave.Evidencias.Where(x => x.PosicaoEvidencia == 3).FirstOrDefault();
                    if (j != null)
                    {
                        MapSave.Evidencias.Remove(j);
                    }
                }
                Lista.Add(
                   new JustificativaAlteracao
                   {
                       DataHorario = DateTime.Now.ToUniversalTime(),
                       NomeArquivo = "DELETE",
                       PosicaoEvidencia = 3,
                       Usuario = App.UsuarioLogado.UserName,
                       Tipo = 1,
                       Avaliacao = MapeamentoAtual.OIDAvaliacao.ToString(),
                       Mapeamento = MapeamentoAtual.OIDMapeamento == 0 ? MapeamentoAtual.MobileID_Mapeamento : MapeamentoAtual.OIDMapeamento.ToString()
                   }
               );
                MapSave.Mapeamento.Evidencia3 = string.Empty;
            }

            return Lista;
        }

        /// <summary>
        /// Builds the single-record sync payload from the working copy, stamped with the current
        /// UTC time and the logged user.
        /// </summary>
        private SyncAvaliacaoRisco RetornarSyncAvaliacao()
        {
            var SyncAvaliacao = new SyncAvaliacaoRisco
            {
                DataHorarioDispositivo = DateTime.UtcNow.ToUniversalTime(),
                Avaliacao = MapSave.Mapeamento,
                Controles = MapSave.ControlesSelecionados,
                Justificativas = MapSave.Evidencias,
                Username = App.UsuarioLogado.UserName
            };
            // Empty GCRecord values are sent as "0". A non-empty GCRecord on a control is the same
            // marker that AdicionarControleSTKControles uses to skip a row.
            SyncAvaliacao.Avaliacao.GCRecord_Avaliacao = string.IsNullOrEmpty(SyncAvaliacao.Avaliacao.GCRecord_Avaliacao) ? "0" : SyncAvaliacao.Avaliacao.GCRecord_Avaliacao;
            SyncAvaliacao.Avaliacao.GCRecord_Mapeamento = string.IsNullOrEmpty(SyncAvaliacao.Avaliacao.GCRecord_Mapeamento) ? "0" : SyncAvaliacao.Avaliacao.GCRecord_Mapeamento;

            // ForEach needs ControlesSelecionados to be a non-null list; a null value throws here,
            // on the main thread, before the worker task starts.
            SyncAvaliacao.Controles.ForEach(X =>
            {
                X.GCRecord = string.IsNullOrEmpty(X.GCRecord) ? "0" : X.GCRecord;
            });

            return SyncAvaliacao;
        }

        #endregion

        #region Evidencias/funções grids/imagens

        /// <summary>
        /// Handles taps on an evidence slot grid and on the change-image image. It either opens the
        /// camera or gallery picker and stores the result in the slot, or shows the slot full
        /// screen. Offline placeholders only raise an alert.
        /// </summary>
        private async void Evidencia_Click(object sender, EventArgs e)
        {
            Grid GridIMG;
            StackLayout StackEmptyImg;
            ActivityIndicator activity;

            try
            {
                // A tap can come from an Image (the change-image control) or from a slot Grid. For
                // an Image, the grid is chosen from PosicaoImagem, which MostrarimgFullScreen set
                // when the slot was opened.
                Image EvidenciaImg = sender as Image;
                GridIMG = sender as Grid;
                if (EvidenciaImg != null && GridIMG == null)
                {
                    GridIMG = PosicaoImagem == "1" ? gridEvidencia1 : PosicaoImagem == "2" ? gridEvidencia2 : gridEvidencia3;
                }
                // Each slot grid is expected to contain a StackLayout (the empty look), an
                // ActivityIndicator and an Image; the first child of each type is used.
                StackEmptyImg = GridIMG.Children.Where(x => x is StackLayout).FirstOrDefault() as StackLayout;
                activity = GridIMG.Children.Where(x => x is ActivityIndicator).FirstOrDefault() as ActivityIndicator;
                Image IMG = GridIMG.Children.Where(x => x is Image).FirstOrDefault() as Image;

                // "wifioff" is set by adicionarImagemEvidencias on remote evidence that could not
                // be loaded without a connection.
                if (IMG.StyleId == "wifioff")
                {
                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("NecessarioNetVizualizar"), LangHelperPCL.GetText("BotaoAlerta"));
                    return;
                }

                var EntradaCamera = false;

                // The slot's stored file name is looked up by the grid's StyleId, where "1" and
                // "2" name those slots and anything else means slot 3. It is checked only when the
                // slot already shows something or the tap came from the change-image control.
                if (IMG.Source != null || EvidenciaImg != null)
                {
                    EntradaCamera = MapeamentoAuxiliar.RetornarEntradaMetodoCamera(GridIMG.StyleId == "1" ? MapSave.Mapeamento.Evidencia1 : GridIMG.StyleId == "2" ? MapSave.Mapeamento.Evidencia2 : MapSave.Mapeamento.Evidencia3);
                }

                // The picker opens when the slot is empty, when the change-image control was used,
                // or when the auxiliary reports the stored name as a camera entry. In the last
                // case the title gets lblModoCaptura2 as a prefix. A plain tap on a filled slot
                // goes to the full-screen view instead.
                if (IMG.Source == null || EvidenciaImg != null || EntradaCamera)
                {
                    string lblCancelar = LangHelperPCL.GetText("lblCancelar");
                    string Resultado = await DisplayActionSheet(EntradaCamera ? LangHelperPCL.GetText("lblModoCaptura2") + ". " + LangHelperPCL.GetText("lblModoCapturaImagem") : LangHelperPCL.GetText("lblModoCapturaImagem"),
                                                          lblCancelar,
                                                          null,
                        LangHelperPCL.GetText("lblCamera"),
                        LangHelperPCL.GetText("lblGaleria")
                        );

                    // A dismissed sheet returns null and the cancel button returns its own
                    // caption; both leave the slot untouched.
                    if (Resultado == null || Resultado == lblCancelar)
                    {
                        return;
                    }

                    // The slot switches to its loading look and the page counts as edited before
                    // the capture starts, even if the capture then fails.
                    AtivarLoading(true);
                    Editado = true;

                    Tuple<byte[], string> ImageSelecionada;

                    if (Resultado == LangHelperPCL.GetText("lblCamera"))
                    {
                        ImageSelecionada = await ImagemAuxiliar.CapturarImagem_Camera();
                    }
                    else
                    {
                        ImageSelecionada = await ImagemAuxiliar.CapturarImagem_Galeria();
                    }



                    // A capture succeeds only with bytes and the status text "ok"; any other
                    // status text is shown to the user as the error message.
                    if (ImageSelecionada.Item1 != null && ImageSelecionada.Item2 == "ok")
                    {
                        if (GridIMG.StyleId == "1")
                        {
                            // A previous local file for the slot is deleted before it is replaced
                            // only when it was taken on this page (it is still a pending evidence):
                            // the stored record keeps naming its own file until a save. Remote
                            // names, which contain "HTTP" in either case, are left alone.
                            if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia1) && !MapSave.Mapeamento.Evidencia1.Contains("HTTP") && !MapSave.Mapeamento.Evidencia1.Contains("http") && MapSave.Evidencias.Any(x => x.NomeArquivo == MapSave.Mapeamento.Evidencia1))
                            {
                                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia1);
                            }
                            PosicaoImagem = "1";
                            Evidencia_1 = ImageSelecionada.Item1;
                        }
                        else if (GridIMG.StyleId == "2")
                        {
                            if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia2) && !MapSave.Mapeamento.Evidencia2.Contains("HTTP") && !MapSave.Mapeamento.Evidencia2.Contains("http") && MapSave.Evidencias.Any(x => x.NomeArquivo == MapSave.Mapeamento.Evidencia2))
                            {
                                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia2);
                            }
                            PosicaoImagem = "2";
                            Evidencia_2 = ImageSelecionada.Item1;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia3) && !MapSave.Mapeamento.Evidencia3.Contains("HTTP") && !MapSave.Mapeamento.Evidencia3.Contains("http") && MapSave.Evidencias.Any(x => x.NomeArquivo == MapSave.Mapeamento.Evidencia3))
                            {
                                DependencyService.Get<CalleRo.PCL.Dependency.IImagem>().ExcluirImagem(MapSave.Mapeamento.Evidencia3);
                            }
                            PosicaoImagem = "3";
                            Evidencia_3 = ImageSelecionada.Item1;
                        }

                        // The thumbnail gets a 128×128 copy, while the slot property above has
                        // already stored and shown the full image.
                        IMG.Source = DependencyService.Get<IImagem>().RedimensionarImagem(ImageSelecionada.Item1, 128, 128).ByteArrayToImageSource();

                        IMG.IsVisible = true;
                    }
                    else
                    {
                        // AtivarLoading(false) restores the empty look only when the slot had no
                        // image yet.
                        if (IMG.Source == null)
                        {
                            AtivarLoading(false);
                        }

                        if (ImageSelecionada.Item2 != "ok")
                        {
                            await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ImageSelecionada.Item2, LangHelperPCL.GetText("BotaoAlerta"));
                        }
                    }
                }
                else
                {
                    // The grid's StyleId ("1", "2" or "3") names the slot to show full screen.
                    string StyleID = GridIMG.StyleId;

                    MostrarimgFullScreen(true, StyleID);
                }
            }
            catch (Exception)
            {
            }

            // Local helper that captures GridIMG, StackEmptyImg and activity, so it works only
            // after those are assigned above. Its gray off-color matches the 165,165,165 that
            // DeletarEvidencia_Click uses for an emptied slot.
            void AtivarLoading(bool Mostrar)
            {
                GridIMG.BackgroundColor = Mostrar ? Color.White : Color.FromHex("#A5A5A5");
                StackEmptyImg.IsVisible = !Mostrar;
                activity.IsVisible = Mostrar;
            }
        }

        private void imgClose_Click(object sender, EventArgs e)
        {
            MostrarimgFullScreen(false, null);
        }

        /// <summary>
        /// Shows the full-screen layer with only the image of the chosen slot visible, and records
        /// that slot in PosicaoImagem so that delete and change act on it. Hiding leaves
        /// PosicaoImagem as it was.
        /// </summary>
        private void MostrarimgFullScreen(bool Mostrar, string ImgFullID)
        {
            if (Mostrar)
            {
                absFull.IsVisible = true;
                imgFull1.IsVisible = ImgFullID == "1" ? true : false;
                imgFull2.IsVisible = ImgFullID == "2" ? true : false;
                imgFull3.IsVisible = ImgFullID == "3" ? true : false;
                PosicaoImagem = ImgFullID;
            }
            else
            {
                absFull.IsVisible = false;
            }

        }
        /// <summary>
        /// Stores every pending evidence and justification row locally, each stamped with the
        /// current UTC time just before its insert.
        /// </summary>
        public void SalvarEvidenciasNoDispositivo()
        {

            foreach (var Evidencia in MapSave.Evidencias)
            {
                Evidencia.DataHorario = DateTime.Now.ToUniversalTime();
                JustificativaAlteracaoRepository.Insert(Evidencia);
            }


        }
        /// <summary>
        /// Rewrites the three stored evidence names so that remote URLs point at the fixed host
        /// while keeping their path.
        /// </summary>
        private void AtualizarUrlEvidencias()
        {
            string Atualizar(string urlDesatualizada)
            {
                // An empty name is returned unchanged. A null name, or a name without "/SELSAVIO",
                // throws inside the try and the original value is returned.
                if (urlDesatualizada == string.Empty)
                { return urlDesatualizada; }
                try
                {
                    // Everything from "/SELSAVIO" onward is kept and placed after the fixed host, so
                    // only the path part of a stored URL carries over.
                    string redimensionado = urlDesatualizada.Substring(urlDesatualizada.IndexOf("/SELSAVIO"));
                    return "HTTPS://evidencias.example" + redimensionado;
                }
                catch (Exception)
                {
                    return urlDesatualizada;
                }
            }

            // The whole rewrite is skipped when the working copy does not exist yet, as happens
            // during the first connectivity callback in the constructors.
            try
            {
                if (MapSave == null)
                {
                    return;
                }

                MapSave.Mapeamento.Evidencia1 = Atualizar(MapSave.Mapeamento.Evidencia1);
                MapSave.Mapeamento.Evidencia2 = Atualizar(MapSave.Mapeamento.Evidencia2);
                MapSave.Mapeamento.Evidencia3 = Atualizar(MapSave.Mapeamento.Evidencia3);
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AtualizarUrlEvidencias");
                DisplayAlert(LangHelperPCL.GetText("TituloDisplay"), "Erro ao selecionar o mapeamento - método AtualizarUrlEvidencias - classe DetalheMapeamentoPage", "OK");
            }


        }
        /// <summary>
        /// Refreshes the three evidence thumbnails from the stored names. Local files load from the
        /// device root folder; remote files load as images or as type icons when online, and as an
        /// offline placeholder otherwise. Slots flagged for deletion are left as they are. It runs
        /// from the edit constructor and on each connectivity change.
        /// </summary>
        public void adicionarImagemEvidencias()
        {
            try
            {
                // All slots start as "wifion"; only a slot that ends in the offline placeholder is
                // marked "wifioff", which Evidencia_Click checks.
                img_evidencia1.StyleId = "wifion";
                img_evidencia2.StyleId = "wifion";
                img_evidencia3.StyleId = "wifion";

                // URLs are rewritten before the names are tested for "HTTP" below, so a remote
                // name keeps that prefix after the rewrite.
                AtualizarUrlEvidencias();

                if (!ExcluirEv1)
                {
                    // A name without "HTTP" in any case is a file on the device, addressed as the
                    // platform root folder plus "/" plus the name.
                    if (MapSave != null && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia1) && !MapSave.Mapeamento.Evidencia1.ToUpper().Contains("HTTP"))
                    {
                        imgFull1.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia1;
                        gridEvidencia1.BackgroundColor = Color.White;
                        stkEvidencia1.IsVisible = false;
                        ACIEvidencia1.IsVisible = true;
                        img_evidencia1.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia1;
                        img_evidencia1.IsVisible = true;
                    }
                    else if (InternetAuxiliar.ContemConexao && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia1))
                    {
                        // Remote evidence is classified by extension. Images and GIFs load from
                        // their URL, while documents show a bundled icon. For example, a PDF shows
                        // "pdf.png", and an unknown type shows "arquivo.png".
                        var TipoArquivo = MapeamentoAuxiliar.VerificarExtensaoEvidencia(MapSave.Mapeamento.Evidencia1);

                        IsImage1 = TipoArquivo == TipoArquivo.Imagem;
                        var img = TipoArquivo == TipoArquivo.Imagem ? MapSave.Mapeamento.Evidencia1 :
                            TipoArquivo == TipoArquivo.Gif ? MapSave.Mapeamento.Evidencia1 :
                            TipoArquivo == TipoArquivo.PDF ? "pdf.png" :
                            TipoArquivo == TipoArquivo.Word ? "word.png" :
                            TipoArquivo == TipoArquivo.Excel ? "excel.png" :
                            TipoArquivo == TipoArquivo.Txt ? "txt.png" :
                            TipoArquivo == TipoArquivo.PPT ? "ppt.png" :
                            TipoArquivo == TipoArquivo.XML ? "xml.png" : "arquivo.png";

                        imgFull1.Source = img;
                        img_evidencia1.Source = img;
                        gridEvidencia1.BackgroundColor = Color.White;
                        stkEvidencia1.IsVisible = false;
                        ACIEvidencia1.IsVisible = true;
                        img_evidencia1.IsVisible = true;

                    }
                    else if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia1) && !ExcluirEv1)
                    {
                        // Without a connection, a remote slot shows "nowifi.png" with its
                        // indicator hidden. Tapping it then only raises the "needs internet"
                        // alert.
                        gridEvidencia1.BackgroundColor = Color.White;
                        ACIEvidencia1.IsVisible = false;
                        stkEvidencia1.IsVisible = false;
                        img_evidencia1.Source = "nowifi.png";
                        img_evidencia1.StyleId = "wifioff";
                        img_evidencia1.IsVisible = true;
                    }
                }

                // Slot 2 follows the same three cases as slot 1, using Evidencia2 and its own
                // controls.
                if (!ExcluirEv2)
                {
                    if (MapSave != null && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia2) && !MapSave.Mapeamento.Evidencia2.ToUpper().Contains("HTTP"))
                    {
                        imgFull2.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia2;
                        gridEvidencia2.BackgroundColor = Color.White;
                        stkEvidencia2.IsVisible = false;
                        ACIEvidencia2.IsVisible = true;
                        img_evidencia2.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia2;
                        img_evidencia2.IsVisible = true;
                    }
                    else if (InternetAuxiliar.ContemConexao && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia2))
                    {
                        var TipoArquivo = MapeamentoAuxiliar.VerificarExtensaoEvidencia(MapSave.Mapeamento.Evidencia2);

                        IsImage2 = TipoArquivo == TipoArquivo.Imagem;
                        var img = TipoArquivo == TipoArquivo.Imagem ? MapSave.Mapeamento.Evidencia2 :
                            TipoArquivo == TipoArquivo.Gif ? MapSave.Mapeamento.Evidencia2 :
                            TipoArquivo == TipoArquivo.PDF ? "pdf.png" :
                            TipoArquivo == TipoArquivo.Word ? "word.png" :
                            TipoArquivo == TipoArquivo.Excel ? "excel.png" :
                            TipoArquivo == TipoArquivo.Txt ? "txt.png" :
                            TipoArquivo == TipoArquivo.PPT ? "ppt.png" :
                            TipoArquivo == TipoArquivo.XML ? "xml.png" : "arquivo.png";

                        imgFull2.Source = img;
                        img_evidencia2.Source = img;
                        gridEvidencia2.BackgroundColor = Color.White;
                        stkEvidencia2.IsVisible = false;
                        ACIEvidencia2.IsVisible = true;
                        img_evidencia2.IsVisible = true;

                    }
                    else if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia2) && !ExcluirEv2)
                    {
                        gridEvidencia2.BackgroundColor = Color.White;
                        ACIEvidencia2.IsVisible = false;
                        stkEvidencia2.IsVisible = false;
                        img_evidencia2.Source = "nowifi.png";
                        img_evidencia2.StyleId = "wifioff";
                        img_evidencia2.IsVisible = true;
                    }
                }

                // Slot 3 follows the same three cases as slot 1, using Evidencia3 and its own
                // controls.
                if (!ExcluirEv3)
                {
                    if (MapSave != null && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia3) && !MapSave.Mapeamento.Evidencia3.ToUpper().Contains("HTTP"))
                    {
                        imgFull3.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia3;
                        gridEvidencia3.BackgroundColor = Color.White;
                        stkEvidencia3.IsVisible = false;
                        ACIEvidencia3.IsVisible = true;
                        img_evidencia3.Source = DependencyService.Get<IDisco>().RetornarPastaRaiz() + "/" + MapSave.Mapeamento.Evidencia3;
                        img_evidencia3.IsVisible = true;
                    }
                    else if (InternetAuxiliar.ContemConexao && !string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia3))
                    {
                        var TipoArquivo = MapeamentoAuxiliar.VerificarExtensaoEvidencia(MapSave.Mapeamento.Evidencia3);

                        IsImage3 = TipoArquivo == TipoArquivo.Imagem;
                        var img = TipoArquivo == TipoArquivo.Imagem ? MapSave.Mapeamento.Evidencia3 :
                            TipoArquivo == TipoArquivo.Gif ? MapSave.Mapeamento.Evidencia3 :
                            TipoArquivo == TipoArquivo.PDF ? "pdf.png" :
                            TipoArquivo == TipoArquivo.Word ? "word.png" :
                            TipoArquivo == TipoArquivo.Excel ? "excel.png" :
                            TipoArquivo == TipoArquivo.Txt ? "txt.png" :
                            TipoArquivo == TipoArquivo.PPT ? "ppt.png" :
                            TipoArquivo == TipoArquivo.XML ? "xml.png" : "arquivo.png";

                        imgFull3.Source = img;
                        img_evidencia3.Source = img;
                        gridEvidencia3.BackgroundColor = Color.White;
                        stkEvidencia3.IsVisible = false;
                        ACIEvidencia3.IsVisible = true;
                        img_evidencia3.IsVisible = true;

                    }
                    else if (!string.IsNullOrEmpty(MapSave.Mapeamento.Evidencia3) && !ExcluirEv3)
                    {
                        gridEvidencia3.BackgroundColor = Color.White;
                        ACIEvidencia3.IsVisible = false;
                        stkEvidencia3.IsVisible = false;
                        img_evidencia3.Source = "nowifi.png";
                        img_evidencia3.StyleId = "wifioff";
                        img_evidencia3.IsVisible = true;
                    }
                }

                // View mode comes after the thumbnails, since it enables only the slots that have
                // one. Permissao is assumed to be non-null here; a null value throws and is logged.
                if (!Permissao.Editar)
                {
                    HabilitarImagensModoVizualizacao();
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AdicionarImagemEvidencias");
            }

        }

        /// <summary>
        /// View-only mode: the change and delete buttons are hidden, and a slot stays tappable only
        /// if its thumbnail has a source, so empty slots cannot open the picker.
        /// </summary>
        private void HabilitarImagensModoVizualizacao()
        {
            BtnAlterarImg.IsVisible = false;
            BtnDeletar.IsVisible = false;
            gridEvidencia1.IsEnabled = img_evidencia1.Source != null;
            gridEvidencia2.IsEnabled = img_evidencia2.Source != null;
            gridEvidencia3.IsEnabled = img_evidencia3.Source != null;
        }

        /// <summary>
        /// After confirmation, marks the slot named by PosicaoImagem for deletion and resets its
        /// look to empty. Files and records are changed only when the page is saved, through the
        /// ExcluirEvidencias methods.
        /// </summary>
        private async void DeletarEvidencia_Click(object sender, EventArgs e)
        {
            if (await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("DeletarEvidencia"),
                       LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta")))
            {
                try
                {
                    loadingGrid.IsVisible = true;

                    // The full-screen layer is closed first, because the image it shows is about
                    // to be cleared.
                    absFull.IsVisible = false;

                    await Task.Delay(300);

                    // The slot comes from PosicaoImagem, which MostrarimgFullScreen set when the
                    // image was opened. A value other than "1", "2" or "3" changes nothing but
                    // still marks the page as edited.
                    if (PosicaoImagem == "1")
                    {
                        ExcluirEv1 = true;
                        imgFull1.Source = null;
                        stkEvidencia1.BackgroundColor = Color.FromRgb(165, 165, 165);
                        gridEvidencia1.BackgroundColor = Color.FromRgb(165, 165, 165);
                        img_evidencia1.Source = null;
                        img_evidencia1.IsVisible = false;
                        ACIEvidencia1.IsVisible = false;
                        stkEvidencia1.IsVisible = true;
                    }
                    else if (PosicaoImagem == "2")
                    {
                        ExcluirEv2 = true;
                        imgFull2.Source = null;
                        stkEvidencia2.BackgroundColor = Color.FromRgb(165, 165, 165);
                        gridEvidencia2.BackgroundColor = Color.FromRgb(165, 165, 165);
                        img_evidencia2.Source = null;
                        img_evidencia2.IsVisible = false;
                        ACIEvidencia2.IsVisible = false;
                        stkEvidencia2.IsVisible = true;
                    }
                    else if (PosicaoImagem == "3")
                    {
                        ExcluirEv3 = true;
                        imgFull3.Source = null;
                        stkEvidencia3.BackgroundColor = Color.FromRgb(165, 165, 165);
                        gridEvidencia3.BackgroundColor = Color.FromRgb(165, 165, 165);
                        img_evidencia3.Source = null;
                        img_evidencia3.IsVisible = false;
                        ACIEvidencia3.IsVisible = false;
                        stkEvidencia3.IsVisible = true;
                    }

                    loadingGrid.IsVisible = false;

                    Editado = true;

                }
                catch (Exception)
                {
                    loadingGrid.IsVisible = false;
                }
            }
        }
        #endregion

        #region Eventos Page

        /// <summary>
        /// Connectivity callback: switches the status icon and rebuilds the thumbnails, so offline
        /// placeholders turn into images once the connection returns, and back again when it drops.
        /// </summary>
        private void App_InternetAlteradaStatus(bool Status)
        {
            try
            {
                imgConectividade.Source = Status ? "connection_on.png" : "connection_off.png";
                adicionarImagemEvidencias();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: App_InternetAlteradaStatus");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Only reports the current App.Internet state in an alert.
        /// </summary>
        private void imgConectividade_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (App.Internet)
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetON"), LangHelperPCL.GetText("BotaoAlerta"));
                else
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetOFF"), LangHelperPCL.GetText("BotaoAlerta"));
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: imgConectividade_Clicked");
                loadingGrid.IsVisible = false;
            }
        }

        public void imgVoltar_Clicked(object sender, EventArgs e)
        {
            Voltar();
        }

        /// <summary>
        /// Returning true stops the system from popping the page by itself, so back presses go
        /// through the same confirmation as the on-screen back button. While PopUpInfo is visible,
        /// back does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (PopUpInfo.IsVisible)
            {
                return true;
            }

            // With an image open full screen, back closes the viewer instead of leaving the page.
            if (absFull.IsVisible)
            {
                MostrarimgFullScreen(false, null);
            }
            else
            {
                Voltar();
            }

            return true;
        }

        /// <summary>
        /// Leaves the page, asking first when Editado is set. Answering no keeps the page open, and
        /// the guard is reset so back works again.
        /// </summary>
        private async void Voltar()
        {
            if (!PodeVoltar)
            {
                return;
            }

            try
            {
                PodeVoltar = false;

                loadingGrid.IsVisible = true;

                await Task.Delay(200);

                // Unsaved changes need a yes before popping; the connectivity subscription is
                // removed only on the paths that actually leave.
                if (Editado)
                {
                    if (await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("AlteracaoSemSalvar"),
                       LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta")))
                    {
                        App.InternetAlteradaStatus -= App_InternetAlteradaStatus;
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    App.InternetAlteradaStatus -= App_InternetAlteradaStatus;
                    await Navigation.PopAsync();
                }

                loadingGrid.IsVisible = false;
                PodeVoltar = true;
            }
            catch (Exception)
            {
                loadingGrid.IsVisible = false;
                PodeVoltar = true;
            }
        }

        /// <summary>
        /// Shows a new animated sync popup inside stackPopUpFrame, or hides and discards it. The
        /// frame is cleared first so only one popup is present at a time.
        /// </summary>
        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                stackPopUpFrame.Children.Clear();
                var CaminhoSVGIconeCloud = new string[] { "uploadcloud.png", "downloadcloud.png" };

                var Lbl = LangHelperPCL.GetText("lblSyncing").Replace(".", "");

                var PopUp = new CalleRoPopUpFrame(Lbl, CaminhoSVGIconeCloud, true)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                PopUp.AnimarPopUp();

                stackPopUpFrame.Children.Add(PopUp);

                stackPopUpFrame.IsVisible = true;
            }
            else
            {
                stackPopUpFrame.IsVisible = false;
                // The popup's animation loops run until its Sincronismo is cleared.
                stackPopUpFrame.Children.OfType<CalleRoPopUpFrame>().ForEach(x => x.Sincronismo = false);
                stackPopUpFrame.Children.Clear();
            }
        }

        /// <summary>
        /// Called by SyncService when the upload ends. A server in maintenance, or changed
        /// permissions for this screen, stops the popup and shows a message without writing
        /// anything. Otherwise the returned payload is stored as Processado, the risk factor is
        /// recalculated, and the page closes.
        /// </summary>
        private void Service_SyncFininshed(object Obj)
        {
            try
            {
                if (App.ServidorEmManutencao)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Sincronizando = false;
                        PopUpInfo.MostrarMsgServidorManutencao();
                    });
                }
                else if (App.PermissoesTelasAlteradas.Contains("ORLAPAAVALIACAO"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Sincronizando = false;
                        PopUpInfo.MostrarMsgPermissoesAlteradas();
                    });
                }
                else
                {
                    // The payload handed back is the SyncAvaliacaoRisco sent by
                    // SalvarMapeamentoComInternet. Its controls and record are stored with
                    // Processado status, so they are not picked up as pending again.
                    var AvalRisco = (SyncAvaliacaoRisco)Obj;

                    MedidaControleRepository.InserirOuAlterar(AvalRisco.Controles, StatusRegistro.Processado);

                    MapeamentoRepository.InserirOuAlterar(new List<Mapeamento>() { AvalRisco.Avaliacao }, StatusRegistro.Processado);

                    AuxiliarGeral.SalvarLogErroBanco("Sincronismo realizado com sucesso Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion, AvalRisco.DataHorarioDispositivo, "AvaliacaoRisco");

                    // Risk factor calculations run for the synced record after it is stored and
                    // before the page closes.
                    AuxiliarCalculo.ProcessarCalculosFatorRisco(new List<Mapeamento>() { AvalRisco.Avaliacao });

                    // Justification rows may be keyed by server ids or by mobile ids. Both pairs
                    // are updated, so the rows are marked whichever key they were saved with.
                    JustificativaAlteracaoRepository.UpdateStatusRegistroJustificativaPorAvaliacao(
                        MapSave.Mapeamento.OIDAvaliacao.ToString(),
                        MapSave.Mapeamento.OIDMapeamento.ToString());

                    JustificativaAlteracaoRepository.UpdateStatusRegistroJustificativaPorAvaliacao(
                        MapSave.Mapeamento.MobileID_Avaliacao,
                        MapSave.Mapeamento.MobileID_Mapeamento);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Sincronizando = false;
                        OnSalvarClicado?.Invoke(UnidadeSelecionada.Superior);
                        App.InternetAlteradaStatus -= App_InternetAlteradaStatus;
                        Navigation.PopAsync();
                    });
                }
            }
            catch (Exception)
            {
                // Any failure while writing the synced result re-subscribes to connectivity
                // changes and hides the popup, as the sync error handler does.
                App.InternetAlteradaStatus += App_InternetAlteradaStatus;
                Device.BeginInvokeOnMainThread(() => Sincronizando = false);
            }
        }

        /// <summary>
        /// Called by SyncService when the upload fails. The popup is removed, and returned errors
        /// open LogErrosSyncPage while a plain message is shown in an alert. The page stays open
        /// and is re-subscribed to connectivity changes.
        /// </summary>
        private void Service_SyncError(string Mensagem, List<string> ErrosRetorno)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Sincronizando = false;
                if (ErrosRetorno.Count > 0)
                {
                    // Each returned error becomes a SyncErrorResult with the alert title, stored
                    // in App.ErrorMessage for the log page that is opened next.
                    App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                    Navigation.PushAsync(new LogErrosSyncPage());
                }
                else
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                }
                // Removes the first justification row, so a second save attempt asks for and adds
                // a new one instead of sending two.
                var Justificativa = MapSave.Evidencias.Where(X => X.Tipo == 0).FirstOrDefault();
                MapSave.Evidencias.Remove(Justificativa);
                App.InternetAlteradaStatus += App_InternetAlteradaStatus;
            });
        }
        #endregion

        #region Atualizar classes de variáveis(agora apenas probabilidade, severidade, exposição, etc)

        /// <summary>
        /// Handles a single-value probability choice. It stores the OID on the record, updates the
        /// label when there is a description, refreshes the warnings, and pops the picker page this
        /// page pushed in Probabilidade_Click.
        /// </summary>
        private void AtualizarProbabilidade(Probabilidade prob)
        {
            try
            {
                ProbabilidadeMapAtual = prob;
                MapSave.Mapeamento.Probabilidade = prob.OID;
                if (MapeamentoAtual != null)
                {
                    MapeamentoAtual.Probabilidade = prob.OID;
                }
                // An empty description leaves the previous label text in place.
                if (!string.IsNullOrEmpty(prob.Descricao))
                {
                    lblProbabilidade.Text = prob.Descricao;
                }

                AplicarAvisoProbabilidadeSeveridade();

                Editado = true;

                Navigation.PopAsync();
            }

            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AtualizarProbabilidade");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Same steps as AtualizarProbabilidade, for severity.
        /// </summary>
        private void AtualizarSeveridade(Severidade sev)
        {
            try
            {
                SeveridadeMapAtual = sev;
                MapSave.Mapeamento.Severidade = sev.OID;
                if (MapeamentoAtual != null)
                {
                    MapeamentoAtual.Severidade = sev.OID;
                }
                if (!string.IsNullOrEmpty(sev.Descricao))
                {
                    lblSeveridade.Text = sev.Descricao;
                }


                AplicarAvisoProbabilidadeSeveridade();

                Editado = true;

                Navigation.PopAsync();
            }

            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AtualizarSeveridade");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Stores the chosen exposure time on the record and label and pops the picker page. Unlike
        /// probability and severity, it does not refresh the warnings.
        /// </summary>
        private void AtualizarExposicao(TemposExposicao Expo)
        {
            try
            {
                ExposicaoMapAtual = Expo;
                MapSave.Mapeamento.TempoExposicao = Expo.OID;
                if (MapeamentoAtual != null)
                {
                    MapeamentoAtual.TempoExposicao = Expo.OID;
                }
                if (!string.IsNullOrEmpty(Expo.Descricao))
                {
                    lblExposicao.Text = Expo.Descricao;
                }

                Editado = true;

                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AtualizarExposicao");
                loadingGrid.IsVisible = false;
            }
        }



        #endregion

        #region Aplicar aviso de preenchimento nos campos obigatórios/Popular os campos ao salvar
        /// <summary>
        /// Shows the fill-in warning and the warning edit icon when the auxiliary check finds the
        /// mapping fields incomplete; otherwise clears the text and uses the normal icon.
        /// </summary>
        public void AplicarErroCampoMapeamento()
        {
            try
            {
                if (MapeamentoAuxiliar.VerificarCamposMapeamentosIncorreto(MapSave.Mapeamento))
                {
                    LBLPreenchimentoMapeamento.Text = LangHelperPCL.GetText("LBLPreenchimento");
                    BTNEditarMap.Source = "editarCP.png";
                }
                else
                {
                    LBLPreenchimentoMapeamento.Text = "";
                    BTNEditarMap.Source = "editarC.png";
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AplicarErroCampoMapeamento");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Refreshes the mapping descriptions and the controls list from the working copy after a
        /// child page returns. Missing lookups show "..." and the lesion label is wrapped in
        /// brackets, for example "[...]".
        /// </summary>
        public void AlterarDescricaoCampos()
        {
            try
            {
                Editado = true;
                var EventoDescricao = EventoIndesejadoRepository.Get().Where(X => X.OID == MapSave.Mapeamento.EventoIndesejado).FirstOrDefault();

                var CondicaoDescricao = CondicoesPerigosasRepository.Get().Where(X => X.OID == MapSave.Mapeamento.CondicaoPerigosa).FirstOrDefault();

                var Circusntancia = MapSave.Mapeamento.Circunstancias;

                var LesaoDano = LesoesDanoRepository.Get().Where(X => X.OID == MapSave.Mapeamento.LesaoDano).FirstOrDefault();

                lblEventoIndesejado.Text = EventoDescricao != null ? EventoDescricao.Descricao : "...";

                lblCondicaoPerigosa.Text = CondicaoDescricao != null ? CondicaoDescricao.Descricao : "...";

                lblCircunstancia.Text = "[" + (string.IsNullOrEmpty(Circusntancia) ? "..." : Circusntancia) + "]";

                lblLesaoDano.Text = LesaoDano != null ? "[" + LesaoDano.Descricao + "]" : "[...]";

                // The list is cleared before it is rebuilt, but the new labels are added through
                // BeginInvokeOnMainThread, so they appear after this method returns.
                stkControles.Children.Clear();

                var Controles = ControleRepository.GetControlesSELSAVIO();

                var Qualidades = QualidadeControleRepository.Get();

                foreach (var item in MapSave.ControlesSelecionados)
                {
                    AdicionarControleSTKControles(Controles, Qualidades, item);
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AlterarDescricaoCampos");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Adds one label for a control measure, formatted as "control description [quality
        /// description]". For example, a control "Guard" with no matching quality gives "Guard
        /// [?]". Rows whose control is not found are skipped.
        /// </summary>
        public void AdicionarControleSTKControles(List<Controle> Controles, List<QualidadesControle> QualidadesControle, MedidaControle item)
        {
            try
            {
                // A non-empty GCRecord marks a row that is not displayed, and
                // RetornarSyncAvaliacao sends empty ones as "0".
                if (!string.IsNullOrEmpty(item.GCRecord))
                {
                    return;
                }

                var Controle = Controles != null && Controles.Count > 0 ? Controles.Where(x => x.OID == item.Controle).FirstOrDefault() : null;

                if (Controle != null)
                {
                    var Qualidade = QualidadesControle != null && QualidadesControle.Count > 0 ? QualidadesControle.Where(x => x.OID == item.Qualidade).FirstOrDefault() : null;

                    var Texto = "";

                    Texto += Controle != null ? Controle.Descricao : "?";

                    Texto += " [";

                    Texto += Qualidade != null ? Qualidade.Descricao : "?";

                    Texto += "]";

                    // The label is added through the main thread because PopularTela calls this
                    // method from a background task.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            stkControles.Children.Add(new Label
                            {
                                Text = Texto,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = Color.Black,
                                FontSize = 12
                            });
                        }
                        catch (Exception ex)
                        {
                            LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AdicionarControleSTKControles, segundo");
                            loadingGrid.IsVisible = false;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: AdicionarControleSTKControles, primeiro");
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Asks the variable helper whether probability and severity are invalid for the current
        /// record. When one is, its label is blanked and its warning text and icon are shown;
        /// otherwise an empty label becomes "--".
        /// </summary>
        public void AplicarAvisoProbabilidadeSeveridade()
        {
            var ProbVariavelDesativada = Auxiliar.ControleMapAuxiliar.VariavelAuxiliar.ValidarProbabilidade(MapSave.Mapeamento);
            var SevVariavelDesativada = Auxiliar.ControleMapAuxiliar.VariavelAuxiliar.ValidarSeveridade(MapSave.Mapeamento);

            lblSeveridade.Text = SevVariavelDesativada ? "" : string.IsNullOrEmpty(lblSeveridade.Text) ? "--" : lblSeveridade.Text;
            lblProbabilidade.Text = ProbVariavelDesativada ? "" : string.IsNullOrEmpty(lblProbabilidade.Text) ? "--" : lblProbabilidade.Text;

            LBLPreenchimentoProbabilidade.IsVisible = imgProbabilidadeNull.IsVisible = ProbVariavelDesativada;
            LBLPreenchimentoSeveridade.IsVisible = imgSeveridadeNull.IsVisible = SevVariavelDesativada;
        }
        #endregion



        /// <summary>
        /// Hides the loading overlay whenever another page covers this one, because the handlers
        /// that push pages show it and do not hide it themselves.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }
    }
}
