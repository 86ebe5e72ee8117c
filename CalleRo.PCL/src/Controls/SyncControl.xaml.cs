/*
 * Runs the sync button: on a tap it gathers local data for `SyncService`, starts a sync and shows
 * busy, error or finished states. When the service finishes, it writes the downloaded
 * `SyncDownload` into the local SQLite database and records the sync date. The service talks back
 * only through four events, each handled here on the UI thread. The shared flag `isSyncEnabled` is
 * true while a sync runs: it rejects a second tap and keeps the rotating image going. The
 * visibility of `STErro` drives a blinking error loop, and `Animacao` keeps that loop from
 * starting twice. When `DoInserts` finds the first download incomplete, it resets tables and sets
 * `App.AtualizaDados`, which makes the finish handler chain another sync.
 */
namespace CalleRo.PCL.Controls {
    using CalleRo.Domain.Entidades.Sincronismo;
    using Callero.Service;
    using CalleRo.Domain.Entidades.NotMapped;
    using CalleRo.Domain.EventArgs;
    using CalleRo.PCL.Auxiliar;
    using CalleRo.PCL.Banco.Repositorios;
    using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
    using CalleRo.PCL.Banco.Repositorios.Generico;
    using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
    using CalleRo.PCL.Banco.Repositorios.Quantitativo;
    using CalleRo.PCL.Banco.Repositorios.Resultados;
    using CalleRo.PCL.Dados;
    using CalleRo.PCL.Dependency;
    using CalleRo.PCL.Langs;
    using SQLite.Net;
    using System;
    using System.Threading.Tasks;
    using System.Linq;
    using Plugin.DeviceInfo;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static CalleRo.PCL.Auxiliar.AuxiliarCalculo;
    using System.IO;

    public partial class SyncControl {

        /// <summary>
        /// Created once in the constructor, which also hooks its four events. Those events are the
        /// only way results of a sync reach this control.
        /// </summary>
        private Callero.Service.SyncService syncService;

        /// <summary>
        /// True from the moment a tap starts a sync until the error or finish handler, or a failed
        /// connection check, clears it. `Sync_Tapped` reads it to ignore repeat taps, and the
        /// rotation loop in `AnimaImagemSincronismo` runs while it stays true.
        /// </summary>
        public bool isSyncEnabled;

        //delegate's           
        public delegate void AlterarMensagem(string Mensagem);
        public delegate void OnSyncTapped();
        public delegate void OnSyncFininshed();
        public delegate void TapBotaoInfoDelegate();

        //events
        public event AlterarMensagem SyncAlterarMensagem;
        public event OnSyncTapped StartSyncEvent;
        public event OnSyncTapped StopSyncEvent;
        /// <summary>
        /// Raised both when starting a sync throws inside `Sync_Tapped` and when the service
        /// reports `SyncError`.
        /// </summary>
        public event OnSyncTapped OnError;
        public event OnSyncFininshed SyncFininshed;
        public event TapBotaoInfoDelegate TapBotaoInfo;

        /// <summary>
        /// Hooks the service events, sizes the bar and shows the last sync date read through
        /// `ISyncDate`. `DefinirHeight` reads `Application.Current.MainPage`, so that page must
        /// already exist when the control is built.
        /// </summary>
        public SyncControl() {
            InitializeComponent();


            //Inicializando variaveis 
            syncService = new Callero.Service.SyncService();

            //Registro de eventos 
            syncService.SyncError += syncService_SyncError;
            syncService.SyncFininshed += syncService_SyncFininshed;
            syncService.SyncStarted += syncService_SyncStarted;
            syncService.SyncAlterarMsg += SyncService_SyncAlterarMsg;
            DefinirHeight();

            EsconderSyncImg();

            // When local data has been flagged for refresh, a sync starts by itself 0.3 s later.
            // The callback returns false so the timer fires once, and deferring it lets
            // construction finish before `Sync_Tapped` touches the labels.
            if (App.AtualizaDados) {
                Device.StartTimer(TimeSpan.FromSeconds(0.3), () => {
                    Sync_Tapped(this, new EventArgs());
                    return false;
                });
            }

            var data = DependencyService.Get<ISyncDate>().LeUltimoSync();
            // `LeUltimoSync` returns null when no sync was ever recorded, which selects the
            // localized never-synced text. Otherwise the value is shown as day/month/year
            // hour:minute.
            var txtData = data != null ? Convert.ToDateTime(data).ToString("dd/MM/yyyy HH:mm") : LangHelperPCL.GetText("lblNeverSynced");

            lblStatusSync.Text = LangHelperPCL.GetText("lblLastSync") + txtData;

            //Roda o timer
            Task.Run(() => {
                // The blink loop only runs while `STErro` is visible. If the error panel is hidden
                // at this point, it exits at once and leaves `Animacao` false.
                AnimarInfo();
            });

        }

        /// <summary>
        /// Hides the sync image when the device model name contains the given text. Any exception
        /// while reading device info is ignored, so the constructor still completes.
        /// </summary>
        private void EsconderSyncImg()
        {
            try
            {
                if (CrossDeviceInfo.Current.Model.Contains("SM-G9"))
                {
                    imgSync.IsVisible = false;
                }
            }

            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// `Convert.ToInt32` rounds the page size to the nearest integer. A page of 375.2 by 812
        /// therefore matches and gets a height of 55, while 360 by 640 gets 35.
        /// </summary>
        public void DefinirHeight() {
            int Altura = Convert.ToInt32(Application.Current.MainPage.Height);
            int Largura = Convert.ToInt32(Application.Current.MainPage.Width);

            if(Largura == 375 && Altura == 812) {
                stLayout.HeightRequest = 55;
            }
            else { 
                stLayout.HeightRequest = 35;
            }
        }

        /// <summary>
        /// Called on a background task from `Sync_Tapped`, alongside the sync start, and acts only
        /// when the check fails. It then clears `isSyncEnabled`, which ends the rotation loop, and
        /// swaps the sync panel for the error panel. On success it changes nothing.
        /// </summary>
        protected void CheckInternet() {
            bool enableSync = DependencyService.Get<ICheckConnection>()
            .CheckInternet("www.google.com.br");

            if (!enableSync) {
                isSyncEnabled = false;
                Device.BeginInvokeOnMainThread(() => {
                    STErro.IsVisible = true;
                    // Starting the blink only when `Animacao` is false keeps a second loop from
                    // toggling the same images out of step.
                    if (!Animacao) {
                        Task.Run(() => {
                            AnimarInfo();
                        });
                    }
                    lblStatusErro.Text = "Ops, algo deu errado...";
                    STSinc.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Set to true by `AnimarInfo` while its loop is running, and back to false when the loop
        /// ends.
        /// </summary>
        public bool Animacao { get; set; }

        /// <summary>
        /// Flips both error images every 700 ms for as long as `STErro` is visible. With one image
        /// shown and the other hidden, they alternate. The loop ends at the first check after the
        /// panel is hidden, and `Animacao` stays true until then.
        /// </summary>
        public async void AnimarInfo() {
            while (STErro.IsVisible) {
                Animacao = true;

                await Task.Run(() => {
                    Device.BeginInvokeOnMainThread(() => {
                        ImgErro.IsVisible = !ImgErro.IsVisible;
                        ImgErro1.IsVisible = !ImgErro1.IsVisible;
                    });
                });
                await Task.Delay(700);
            }
            Animacao = false;
        }

        /// <summary>
        /// Verifica se o erro que esta acontecendo ao sincronizar e porque o app nao foi criado
        /// </summary>
        public bool VerificarErroSyncApp() {
            // No level-1 unit after a download means the first sync did not bring the base data.
            // The method then rebuilds part of the tables, flags the data for refresh, and sets
            // both the stored and in-memory last-sync date to a fixed early date. It returns true
            // only in that case.
            var unidade = UnidadeRepository.RetornarUnidadeNivel(1).FirstOrDefault();

            if (unidade == null) {
                AuxiliarRepository.DropTablesParte();
                AuxiliarRepository.CreateTablesParte();

                App.AtualizaDados = true;

                var uLT = new DateTime(1900, 1, 1, 0, 0, 0);
                AuxiliarGeral.SalvarDataUltimaSync(uLT);
                App.UltimaSync = uLT;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens `banco.db3` in the platform database folder and runs the repository writes inside
        /// `RunInTransaction`. Reference tables come first and rows that point to them follow. A
        /// null argument throws before any write. Exceptions are rethrown to
        /// `syncService_SyncFininshed`, and the connection is disposed in `finally` either way.
        /// </summary>
        public void DoInserts(SyncDownload fullSyncObject) {

            var iSqLite = DependencyService.Get<ISQLiteFile>();
            //Path to database

            var db = new SQLiteConnection(iSqLite.Platforma, Path.Combine(iSqLite.DiretorioDb, "banco.db3"));

            try {
                //Se veio null, lança execeção.
                if (fullSyncObject == null)
                    throw new Exception("The SyncObject can't be null. Please contact the support.");
                //Dentro da transação:

                db.RunInTransaction(() => {
                    // The start time is passed to the success or failure log entry written at the
                    // end of the transaction.
                    DateTime horaInicio = DateTime.Now;

                    TarefaCaracterizacaoRepository.InserOuAlterarDados(fullSyncObject.Caracterizacoes);

                    #region Inserts das entidades do SELSAVIO

                    AmbienteRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Ambientes);
                    CondicoesPerigosasRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.CondicoesPerigosas);
                    AgenteRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Agentes);
                    CategoriasControleRepository.InserirOuAtualizarSinc(fullSyncObject.CategoriasControle);
                    ClassesRiscoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.ClassesRisco);
                    AbrangenciaRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Abrangencias);
                    CondicoesOperacaoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.CondicoesOperacao);
                    ConscienciaPerigoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.ConscienciasPerigo);
                    ConsequenciaRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Consequencias);
                    ControleRepository.InserirOuAtualizarSinc(fullSyncObject.Controles);
                    DominioRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Dominios);
                    EficaciasControleRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.EficaciasControle);
                    EnergiasRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Energias);
                    EventoIndesejadoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.EventosIndesejados);
                    LesoesDanoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.LesoesDanos);
                    OrigensPerigoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.OrigensPerigo);
                    PessoasExpostaRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.PessoasExpostas);
                    ProbabilidadeRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Probabilidades);
                    QualidadeControleRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.QualidadesControle);
                    SeveridadeRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Severidades);
                    TemposExposicaoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.TemposExposicao);
                    IntensidadesExposicaoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.IntensidadesExposicao);
                    IncidenciaRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Incidencias);
                    TemporalidadeRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.Temporalidades);
                    TiposExposicaoRepository.InserirOuAtualizarSinc(fullSyncObject.SELSAVIO.TiposExposicao);

                    #endregion

                    #region Inserts das entidades do WCM

                    CategoriaEventoIndesejadoRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.CategoriasPerigo);
                    PerigosWCMRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.Perigos);
                    MatrizRiscoRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.MatrizesRisco);
                    VariavelRiscoWCMRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.VariaveisRisco);
                    OpcaoVariavelRiscoRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.OpcoesVariaveisRisco);
                    MotivosWCMRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.Motivos);
                    AssessmentRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.Assessments);
                    WCMAssessmentOpcaoRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.OpcoesAssessments);

                    #endregion

                    #region Insert fullSyncObjects do WCM que dependem de registros do SELSAVIO
                    // These rows refer to SELSAVIO and WCM records inserted above, so this block
                    // must stay after both regions.
                    ControleTarefaWCMRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.ControlesTarefa);
                    TarefaWCMRepository.InserirOuAtualizarSinc(fullSyncObject.WCM.ComplementosTarefa,
                        CalleRo.Domain.Enums.StatusRegistro.Processado);
                    // Units are written here, before `VerificarErroSyncApp` looks up a level-1
                    // unit further down. Moving the check above this line would report every first
                    // sync as failed.
                    UnidadeRepository.InserirOuAlterar(fullSyncObject.Unidades);
                    WCMAssessmentResultadoRepository.InserirResultadoAssessment();
                    #endregion

                    #region //Insert e Update das tabelas de Mapeamento SELSAVIO
                    MedidaControleRepository.InserirOuAlterar(fullSyncObject.SELSAVIO.MedidasControle,
                        CalleRo.Domain.Enums.StatusRegistro.Processado);
                    MapeamentoRepository.InserirOuAlterar(fullSyncObject.SELSAVIO.Avaliacoes,
                        CalleRo.Domain.Enums.StatusRegistro.Processado);
                    ResultadoMapeamentoRepository.InserirNovoCalculo(fullSyncObject.SELSAVIO.Sumario);
                    #endregion

                    #region //Insert e Update das tabelas de Mapeamento Quantitativo
                    ClasseExposicaoRepository.InserirOuAtualizar(fullSyncObject.SELSAVIO.ClassesExposicao);
                    MedicaoQuantiRepository.InserirOuAtualizar(fullSyncObject.SELSAVIO.MedicoesQuanti);
                    #endregion

                    #region //Inserir LOTO Caso tenha na revisão atual

                    // The LOTO part is optional in the download. When it is null, this whole
                    // section is skipped.
                    if (fullSyncObject.LOTO != null) {
                        LOTOAuxiliarRepository.AtualizarOuDeletar(fullSyncObject.LOTO.Auxiliares);
                        LOTOBloqueioRepository.AtualizarOuDeletar(fullSyncObject.LOTO.Bloqueios,
                            CalleRo.Domain.Enums.StatusRegistro.Processado);
                        LOTORepository.AtualizarOuDeletar(fullSyncObject.LOTO.LOTOs,
                            CalleRo.Domain.Enums.StatusRegistro.Processado);
                        LOTOEnergiaRepository.AtualizarOuDeletar(fullSyncObject.LOTO.Energias);
                        LOTOMaquinaRepository.AtualizarOuDeletar(fullSyncObject.LOTO.Maquinas);

                        // The machine count is recomputed only when the download actually brought
                        // machines, so an empty or null list leaves the stored count alone.
                        if(fullSyncObject.LOTO.Maquinas != null && fullSyncObject.LOTO.Maquinas.Count > 0) {
                            UnidadeRepository.ContarQtdeMaquinas();
                        }
                    }
                    #endregion
                    #region //Calculos que serão reprocessados

                    // Risk factors are recomputed only when the in-memory last-sync date is after
                    // a fixed cutoff. After `VerificarErroSyncApp` resets that date to its early
                    // value, the chained full download fails this test and skips the
                    // recomputation.
                    if (App.UltimaSync > new DateTime(2018, 1, 1, 12, 1, 1)) {
                        ProcessarCalculosFatorRisco(fullSyncObject.SELSAVIO.Avaliacoes);
                    }

                    #endregion

                    // The server time of the last sync, read from disk under the key `UltimaSync`.
                    // When that key has no value, `App.UltimaSync` keeps its current value.
                    object dtSincServidor = DependencyService.Get<IDisco>().RetornaDisco("UltimaSync");

                    if (!VerificarErroSyncApp()) {
                        App.UltimaSync = dtSincServidor == null ? App.UltimaSync : Convert.ToDateTime(dtSincServidor);

                        AuxiliarGeral.SalvarLogErroBanco($"Sincronismo realizado com sucesso, Versao aplicativo: {CrossDeviceInfo.Current.AppVersion}", horaInicio, "Mobile");
                        // Clearing this flag stops the finish handler from chaining another sync.
                        App.AtualizaDados = false;
                    }
                    else {

                        AuxiliarGeral.SalvarLogErroBanco($"Sincronismo realizado com erro, os dados nao foram baixados com sucesso, Versao aplicativo: {CrossDeviceInfo.Current.AppVersion}", horaInicio, "Mobile");
                        // A bug report is posted only when `App.Internet` is true. Any failure
                        // while posting is ignored, so the transaction body still completes.
                        try {
                            if (App.Internet) {
                                string msgBug = "Foi verificado que o primeiro sincronismo do usuario nao foi realizado com sucesso.";
                                BugReportService.Post(App.URLServidor + "Bug/", App.TokenAutenticacao, App.UsuarioLogado.UserName, AuxiliarGeral.RetornarTextoParaEnvio(msgBug));

                            }
                        }
                        catch (Exception) {

                        }
                    }
                });

                //FIM dá transação.
            }
            catch (Exception e) {
                throw e;
            }
            finally {
                //garantindo que a conexão vai ser fechada:
                db.Dispose();
            }
        }

        /// <summary>
        /// Each turn rotates the element to 360° over 800 ms and then snaps it back to 0. The loop
        /// repeats while `isSyncEnabled` is true, and any exception simply ends it.
        /// </summary>
        private async void AnimaImagemSincronismo(VisualElement element) {
            await Task.Run(async () => {
                try {
                    while (isSyncEnabled) {
                        await element.RotateTo(360, 800, Easing.Linear);
                        await element.RotateTo(0, 0);
                    }
                }
                catch {
                    //thats ok
                }
            });
        }

        /// <summary>
        /// Forwards a tap on the error panel to `TapBotaoInfo` subscribers.
        /// </summary>
        public void Erro_Tapped(object sender, EventArgs e) {
            TapBotaoInfo?.Invoke();
        }

        /// <summary>
        /// The flag is set before the animation starts because the rotation loop checks it on its
        /// first pass; if it were still false, the loop would end immediately. `SyncGeral` then
        /// starts the service, whose events report back here.
        /// </summary>
        private void startSync() {
            this.isSyncEnabled = true;
            AnimaImagemSincronismo(this.imgSync);
            syncService.SyncGeral();
        }

        /// <summary>
        /// A first tap shows the wait text, starts the rotation and the internet check, and hands
        /// local data to the service before starting it. A tap during a running sync only updates
        /// the text and colors and returns.
        /// </summary>
        private void Sync_Tapped(object sender, EventArgs e) {
            try {
                Device.BeginInvokeOnMainThread(() => {
                    lblStatusSync.Text = LangHelperPCL.GetText("lblSyncWait");
                    STErro.IsVisible = false;
                    STSinc.IsVisible = true;
                });

                if (isSyncEnabled) {
                    Device.BeginInvokeOnMainThread(() => {
                        lblStatusSync.Text = LangHelperPCL.GetText("lblSyncingWait");
                        STSinc.BackgroundColor = Color.FromHex("#f6ba2f");
                        this.BackgroundColor = Color.FromHex("#f6ba2f");
                    });
                    return;
                }

                Task.Run(() => {
                    AnimaImagemSincronismo(this.imgSync);
                });

                Task.Run(() => {
                    this.CheckInternet();
                });

                // The data must be set on the service before `startSync` calls `SyncGeral`.
                var sendData = AuxiliarGeral.GetDadosParaEnvio();
                syncService.SetDataToPost(sendData);

                this.BackgroundColor = Color.FromHex("#f6ba2f");
                STSinc.BackgroundColor = Color.FromHex("#f6ba2f");

                // The flag is false here after the early return above, so this path flips it to
                // true, raises `StartSyncEvent` and starts the sync. The else branch flips it back
                // and raises `StopSyncEvent`.
                if (!isSyncEnabled) {
                    isSyncEnabled = !isSyncEnabled;
                    StartSyncEvent?.Invoke();

                    this.startSync();
                }
                else {
                    isSyncEnabled = !isSyncEnabled;
                    StopSyncEvent?.Invoke();
                }

            }
            catch (Exception ex) {
                // Any exception while collecting data or starting the service clears the flag,
                // raises `OnError` and swaps to the blinking error panel.
                isSyncEnabled = false;
                OnError?.Invoke();
                Device.BeginInvokeOnMainThread(() => {
                    STErro.IsVisible = true;
                    if (!Animacao) {
                        Task.Run(() => {
                            AnimarInfo();
                        });
                    }

                    lblStatusErro.Text = "Ops, algo deu errado";
                    STSinc.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Shows the text that the service sends at the start of a sync.
        /// </summary>
        private void syncService_SyncStarted(object sender, SyncEventArgs e) {
            Device.BeginInvokeOnMainThread(() => {
                lblStatusSync.Text = e.ResultResponse;
                lblStatus.Text = "Sincronizando";
            });
        }

        /// <summary>
        /// The flag is cleared first so the rotation stops. An alert is added to `App.ErrorMessage`
        /// only when the service sent text. `OnError` is raised right after the panel change is
        /// queued, so subscribers may run before the UI updates.
        /// </summary>
        private void syncService_SyncError(object sender, SyncEventArgs e) {
            isSyncEnabled = false;
            if (!string.IsNullOrEmpty(e.ResultResponse)) {
                var ErrorResult = new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), e.ResultResponse);
                App.ErrorMessage.Add(ErrorResult);
            }

            Device.BeginInvokeOnMainThread(() => {
                STErro.IsVisible = true;

                if (!Animacao) {
                    Task.Run(() => {
                        AnimarInfo();
                    });
                }
                lblStatusErro.Text = "Ops, algo deu errado...";
                STSinc.IsVisible = false;
            });

            OnError?.Invoke();
        }

        /// <summary>
        /// In maintenance, no data is written and the stored sync date is not updated, so the label
        /// shows the previously stored date. If `DoInserts` throws, the exception leaves this
        /// handler before the flag is cleared and before `SyncFininshed` is raised.
        /// </summary>
        private void syncService_SyncFininshed(object sender, SyncEventArgs e) {
            var fullSyncObject = e.Resultado;

            if (!App.ServidorEmManutencao) {
                this.DoInserts(fullSyncObject);
                DependencyService.Get<ISyncDate>().SetaUltimoSync();
            }
            isSyncEnabled = false;
            SyncFininshed?.Invoke();

            Device.BeginInvokeOnMainThread(() => {

                if (App.ServidorEmManutencao) {
                    lblStatusSync.Text = LangHelperPCL.GetText("lblSyncCompleted") + " " +
                    Convert.ToDateTime(DependencyService.Get<ISyncDate>().LeUltimoSync()).ToString("dd/MM/yyyy HH:mm");
                }
                else {
                    lblStatusSync.Text = e.ResultResponse;
                }

                this.BackgroundColor = Color.FromHex("#72bb4e");
                STSinc.BackgroundColor = Color.FromHex("#72bb4e");

                STSinc.IsVisible = true;
                STErro.IsVisible = false;

                lblStatus.Text = "Sincronizado";

                // This chains another sync when DoInserts has just reset the local data. In
                // maintenance DoInserts did not run, and chaining would repeat the call endlessly.
                if (App.AtualizaDados && !App.ServidorEmManutencao) {
                    Device.StartTimer(TimeSpan.FromSeconds(0.3), () => {
                        Sync_Tapped(this, new EventArgs());
                        return false;
                    });
                }
            });
        }

        /// <summary>
        /// Service messages may come from a background thread, so the label change is marshalled to
        /// the main thread.
        /// </summary>
        private void SyncService_SyncAlterarMsg(string Mensagem) {
            Device.BeginInvokeOnMainThread(() => {
                lblStatusSync.Text = Mensagem;
            });
        }
    }
}
