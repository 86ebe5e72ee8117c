/*
 * Sends locally changed records to a server and writes the outcome back into local repositories,
 * reporting progress only through events. SyncGeral runs the whole exchange on a background task:
 * it posts DadosPost, checks for permission changes and the server status code, stamps the reply's
 * records and calls ModificarDados to persist the sent data. The SincronismoIndividual methods
 * each post one kind of record on the caller's thread and report through SyncIndividualFinish or
 * SyncIndividualErro. Every path shares static App state (ServidorEmManutencao,
 * PermissoesTelasAlteradas, ErrorMessage, HasSyncError), which each entry point resets first, so
 * two overlapping syncs see each other's values. SetDataToPost must run before SyncGeral; with
 * DadosPost null the task does nothing after SyncStarted.
 */
using Plugin.DeviceInfo;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Entidades.Modalidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Enums;
using CalleRo.Domain.EventArgs;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Callero.Service
{
    public class SyncService
    {
        #region EventArgs

        /// <summary>
        /// Raised once per successful general sync, just before local data is saved, with the
        /// localized "SalvandoDados" text.
        /// </summary>
        public event AlterarMensagem SyncAlterarMsg;
        /// <summary>
        /// SyncFininshed and SyncError fire from inside the Task.Run body, so handlers run on a
        /// thread-pool thread, not the thread that called SyncGeral; only SyncStarted fires on the
        /// caller's thread.
        /// </summary>
        public event SyncDelegate SyncStarted;
        public event SyncDelegate SyncFininshed;
        public event SyncDelegate SyncError;

        /// <summary>
        /// The background task reads this property when it runs, not when SyncGeral is called, so
        /// assigning a new value in between changes what gets sent.
        /// </summary>
        public SyncUpload DadosPost
        {
            get;
            set;
        }

        #endregion

        public void SetDataToPost(SyncUpload data)
        {
            DadosPost = data;
        }

        /// <summary>
        /// Writes the uploaded data, not the reply's records, into local storage; the reply
        /// supplies only the inconsistency lists. Dados.SELSAVIO and Dados.WCM are dereferenced
        /// without checks, so a reply missing either throws into SyncGeral's catch.
        /// </summary>
        public void ModificarDados(SyncUpload data, SyncDownload Dados)
        {
            AssessmentRepository.InserirOuAtualizarSinc(data.WCMAssessments);
            ControleTarefaWCMRepository.InserirOuAtualizarSinc(data.WCMControlesTarefa);
            // WCM records are stored before the WCM inconsistencies are checked, so they are saved
            // even when the server reports problems with them.
            TarefaWCMRepository.InserirOuAtualizarSinc(data.WCMTarefas, StatusRegistro.Processado);

            // Each SELSAVIO group is stored as Sincronizado only when the server reported no
            // inconsistencies for it. Otherwise its records stay untouched locally and each
            // message is added to App.ErrorMessage.
            if (Dados.SELSAVIO.InconsistenciasAvaliacoes != null && Dados.SELSAVIO.InconsistenciasAvaliacoes.Count > 0)
            {
                App.HasSyncError = true;
                foreach (string item in Dados.SELSAVIO.InconsistenciasAvaliacoes)
                {
                    App.ErrorMessage.Add(new SyncErrorResult("Mapeamento", item));
                }
            }
            else
            {
                MapeamentoRepository.InserirOuAlterar(data.SELSAVIOAvaliacoes, StatusRegistro.Processado);
            }

            if (Dados.SELSAVIO.InconsistenciasMedidas != null && Dados.SELSAVIO.InconsistenciasMedidas.Count > 0)
            {
                App.HasSyncError = true;
                foreach (string item in Dados.SELSAVIO.InconsistenciasMedidas)
                {
                    App.ErrorMessage.Add(new SyncErrorResult("Medidas Controles", item));
                }
            }
            else
            {
                MedidaControleRepository.InserirOuAlterar(data.SELSAVIOMedidasControle, StatusRegistro.Processado);
            }

            if (Dados.SELSAVIO.InconsistenciasJustificativas != null && Dados.SELSAVIO.InconsistenciasJustificativas.Count > 0)
            {
                App.HasSyncError = true;
                foreach (string item in Dados.SELSAVIO.InconsistenciasJustificativas)
                {
                    App.ErrorMessage.Add(new SyncErrorResult("Justificativas", item));
                }
            }
            else
            {
                JustificativaAlteracaoRepository.MarcaEnviados(data.SELSAVIOJustificativas);
            }

			// Unlike the SELSAVIO groups, WCM inconsistencies only add error messages; nothing is
			// skipped because of them.
			if (Dados.WCM.Inconsistencias != null && Dados.WCM.Inconsistencias.Count()>0)
			{
				App.HasSyncError = true;
				foreach (string item in Dados.WCM.Inconsistencias)
				{
					App.ErrorMessage.Add(new SyncErrorResult("WCM", item));
				}
			}

			// These writes run unconditionally, whatever the server reported.
			TarefaCaracterizacaoRepository.InserOuAlterarDados(data.Caracterizacoes);
			UnidadeRepository.InserirOuAlterar(data.Tarefas);
			WCMAssessmentOpcaoRepository.InserirOuAtualizarSinc(data.WCMOpcoes);
			LOTOBloqueioRepository.AtualizarOuDeletar(data.LOTOBloqueios, StatusRegistro.Processado);
			LOTORepository.AtualizarOuDeletar(data.LOTOs, StatusRegistro.Processado);
			// Called without a list, unlike SincronismoIndividualUnidadeSequencia, which passes
			// only the sequences the server accepted.
			UnidadeSequenciaRepository.AtualizarSequenciasParaEnviado();
		}

        /// <summary>
        /// Returns as soon as the task is scheduled; the result arrives only through events. The
        /// outer catch blocks see only exceptions thrown before or while scheduling; anything
        /// thrown inside the task, including a TimeoutException, goes to the inner catch.
        /// </summary>
        public void SyncGeral()
        {
            try
            {
                // Resetting the shared App state keeps a previous run's permissions, errors and
                // maintenance flag from leaking into this run's events.
                App.ServidorEmManutencao = false;
                App.PermissoesTelasAlteradas.Clear();
                App.ErrorMessage.Clear();
                App.HasSyncError = false;

                SyncStarted?.Invoke(this, new SyncEventArgs
                {
                    ResultResponse = LangHelperPCL.GetText("lblSendingData")
                });

                // The task is not awaited or stored, so callers cannot wait on it or cancel it.
                Task.Run(() =>
                {
                    // Start time handed to the error log if the sync fails.
                    DateTime horaInicio = DateTime.UtcNow;
                    try
                    {
                        // LOTO items get SYNC_DATE stamped on the caller's own objects before
                        // sending, so the upload carries the device time of this attempt.
                        if (DadosPost != null)
                        {
                            /*---LOTO---*/
                            if (DadosPost.LOTOs != null)
                                DadosPost.LOTOs.ForEach(x => x.SYNC_DATE = DateTime.UtcNow);
                            if (DadosPost.LOTOBloqueios != null)
                                DadosPost.LOTOBloqueios.ForEach(x => x.SYNC_DATE = DateTime.UtcNow);
                            /*---LOTO---*/

                            var horario = DateTime.UtcNow.ToString("G");
                            // horario is taken before the request and later saved as "UltimaSync",
                            // so the recorded time is when the request started, in the current
                            // culture's "G" format.
                            var Resultado = SincronizacaoService.Get(App.URLServidor + "Mobile/Sincronizar", App.TokenAutenticacao, DadosPost);

                            // Any changed permission ends the sync at once: nothing is saved
                            // locally, UltimaSync is not written and ErrorMessage is not checked.
                            App.PermissoesTelasAlteradas = AuxiliarGeral.VerificarAlteracaoPermissoes(Resultado.Permissoes);

                            if (App.PermissoesTelasAlteradas.Count > 0)
                            {
                                SyncFininshed?.Invoke(this, new SyncEventArgs
                                {
                                    Resultado = Resultado,
                                    ResultResponse = $"{LangHelperPCL.GetText("lblSyncCompleted")}{DateTime.Now:dd/MM/yyyy HH:mm}"
                                });
                                return;
                            }

                            // Status 51 marks server maintenance: these collections are replaced
                            // with empty ones so handlers get nothing to show, UltimaSync is not
                            // saved, ModificarDados is skipped, and control still reaches
                            // SyncFininshed.
                            if (Resultado.StatusCode == 51)
                            {
                                App.ServidorEmManutencao = true;
                                App.StatusMessageManutencao = Resultado.StatusMessage;

                                Resultado.Caracterizacoes = new List<TarefaCaracterizacao>();
                                Resultado.SELSAVIO = new SELSAVIOGeral();
                                Resultado.Unidades = new List<Unidade>();
                                Resultado.WCM = new WCMGeral();
                            }
                            else
                            {
                                // Saved for every status except 51, including failures that throw
                                // at the else below; the catch then restores the previous value
                                // from App.UltimaSync.
                                DependencyService.Get<IDisco>().SalvarDisco(horario, "UltimaSync");

                                if (Resultado.StatusCode == 0)
                                {
                                    App.ServidorEmManutencao = false;
                                    SyncAlterarMsg?.Invoke(LangHelperPCL.GetText("SalvandoDados"));

                                    #region Fotos perigos
                                    // The downloaded list replaces the received one, so handlers
                                    // get whatever BaixarImgPerigos returns.
                                    if (Resultado.WCM.Perigos != null)
                                        Resultado.WCM.Perigos = DependencyService.Get<IImagem>().BaixarImgPerigos(Resultado.WCM.Perigos);
                                    #endregion

                                    #region Atualiza flag de novo registro
                                    if (Resultado.Unidades != null)
                                        Resultado.Unidades.ToList().ForEach(x => x.NovoRegistro = false);

                                    if (Resultado.Caracterizacoes != null)
                                        Resultado.Caracterizacoes.ToList().ForEach(x => x.NovoRegistro = false);
                                    #endregion

                                    #region Mapeamentos
                                    if (Resultado.SELSAVIO.Avaliacoes != null)
                                        Resultado.SELSAVIO.Avaliacoes.ToList().ForEach(x => x.StatusRegistro = StatusRegistro.Enviado);

                                    if (Resultado.SELSAVIO.MedidasControle != null)
                                        Resultado.SELSAVIO.MedidasControle.ToList().ForEach(x => x.StatusRegistro = StatusRegistro.Enviado);

                                    // Each category's file name is derived from its URL first,
                                    // because the download list built next uses that name.
                                    if (Resultado.CategoriasControle != null)
                                    {
                                        Resultado.CategoriasControle.ForEach(y =>
                                        {
                                            y.NomeImagem = DownloadAuxiliar.RetornarNomeArquivo(y.URLImagem);
                                        });

                                        DependencyService.Get<IDisco>().BaixarItens((Resultado.CategoriasControle.Select(Cat => new Download { URL = Cat.URLImagem, Nome = Cat.NomeImagem }).ToList()));
                                    }
                                    #endregion

                                    #region WCM
                                    if (Resultado.WCM.Assessments != null)
                                        Resultado.WCM.Assessments.ToList().ForEach(x => x.Registro = StatusRegistro.Enviado);

                                    if (Resultado.WCM.ControlesTarefa != null)
                                        Resultado.WCM.ControlesTarefa.ToList().ForEach(x => x.Registro = StatusRegistro.Enviado);

                                    if (Resultado.WCM.ComplementosTarefa != null)
                                        Resultado.WCM.ComplementosTarefa.ToList().ForEach(x => x.Registro = StatusRegistro.Enviado);

                                    if (Resultado.WCM.OpcoesAssessments != null)
                                        Resultado.WCM.OpcoesAssessments.ToList().ForEach(x => x.Registro = StatusRegistro.Enviado);
                                    #endregion

                                    #region LOTO
                                    if (Resultado.LOTO != null)
                                    {
                                        if (Resultado.LOTO.LOTOs != null)
                                            Resultado.LOTO.LOTOs.ToList().ForEach(x => x.StatusRegistro = StatusRegistro.Enviado);

                                        if (Resultado.LOTO.Bloqueios != null)
                                            Resultado.LOTO.Bloqueios.ToList().ForEach(x => x.StatusRegistro = StatusRegistro.Enviado);
                                    }
                                    #endregion

                                    // Runs only for status 0; the reply's records stamped above as
                                    // Enviado reach handlers through SyncFininshed, while local
                                    // storage is updated from DadosPost.
                                    ModificarDados(DadosPost, Resultado);

                                    // Logs are cleared only after the local update finished
                                    // without throwing.
                                    LogAuxiliar.DeletarLogs();
                                }
                                else
                                {
                                    // Any status other than 0 or 51 becomes an exception carrying
                                    // the server message, handled by the catch below.
                                    throw new Exception(Resultado.StatusMessage);
                                }
                            }

                            // Raised for status 0 and 51 alike; handlers can tell them apart by
                            // App.ServidorEmManutencao.
                            SyncFininshed?.Invoke(this, new SyncEventArgs
                            {
                                Resultado = Resultado,
                                ResultResponse = $"{LangHelperPCL.GetText("lblSyncCompleted")}{DateTime.Now:dd/MM/yyyy HH:mm}"
                            });
                            // Inconsistencies collected by ModificarDados cause a second event, so
                            // one run can raise both SyncFininshed and SyncError, the latter with
                            // an empty ResultResponse.
                            if (App.ErrorMessage.Count > 0)
                                SyncError?.Invoke(this, new SyncEventArgs());
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner exception's full ToString, including its type and stack, is
                        // preferred over the outer Message.
                        string textoMensagem = e != null && e.InnerException != null ? e.InnerException.ToString() : e.Message;
                        string textoStackTrace = $"StackTrace Nao definido";
                        if (e != null && !string.IsNullOrEmpty(e.StackTrace))
                        {
                            textoStackTrace = e.StackTrace;
                        }
                        AuxiliarGeral.SalvarLogErroBanco($"{ textoMensagem } -- Versao aplicativo: { CrossDeviceInfo.Current.AppVersion }", horaInicio, "Mobile");

                        // Restores the last successful sync time, undoing the earlier save when a
                        // failure status got that far.
                        DependencyService.Get<IDisco>().SalvarDisco(App.UltimaSync, "UltimaSync");

                        try
                        {
                            // A bug report is attempted only with a connection; if it is accepted
                            // the user message becomes the localized ticket text followed by the
                            // error in brackets, with literal "\r\n" sequences in the resource
                            // turned into real newlines.
                            if (App.Internet)
                            {
                                if (BugReportService.Post(App.URLServidor + "Bug/", App.TokenAutenticacao, App.UsuarioLogado.UserName, AuxiliarGeral.RetornarTextoParaEnvio(textoMensagem, textoStackTrace)))
                                {
                                    textoMensagem = $"{ LangHelperPCL.GetText("MSGErroAoUsuarioEnvioTicket").Replace("\\r\\n", Environment.NewLine) }{ "\r\n[".Replace("\r\n", Environment.NewLine) }{ (e != null && e.InnerException != null ? e.InnerException.ToString() : e.Message) }]";
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //ignore  
                        }

                        // The report's own failures are swallowed above so that this event is
                        // always raised.
                        SyncError?.Invoke(this, new SyncEventArgs { ResultResponse = $"{LangHelperPCL.GetText("lblSyncingError")}: {textoMensagem}" });
                    }
                });
            }
            catch (TimeoutException)
            {
                // Only reached if scheduling itself throws, since the task body handles its own
                // exceptions.
                SyncError?.Invoke(this, new SyncEventArgs { ResultResponse = "Tempo limite esgotou." });
            }
            catch (Exception e)
            {
                SyncError?.Invoke(this, new SyncEventArgs { ResultResponse = $"{LangHelperPCL.GetText("lblSyncingError")}: {e.InnerException?.ToString()}" });
            }
        }

        #region sincronismo Individual
        /// <summary>
        /// The individual methods run synchronously, so these handlers run on the caller's thread
        /// before the method returns.
        /// </summary>
        public event ErroSyncIndividual SyncIndividualErro;
        public event SyncIndividualDelegate SyncIndividualFinish;

        public delegate void SyncIndividualDelegate(object Obj);
        public delegate void ErroSyncIndividual(string Mensagem, List<string> ErrosRetorno);

		/// <summary>
		/// Pushes the owning task first so the assessment can point at its server id; e.g. a local
		/// unit found and accepted with OID 57 turns Avaliacao.Unidade into "57", while a return of
		/// 0 leaves it unchanged.
		/// </summary>
		public void SincronismoIndividual(SyncAvaliacaoRisco Post)
		{
			DateTime horaInicio = DateTime.UtcNow;
			App.ServidorEmManutencao = false;

			App.PermissoesTelasAlteradas.Clear();
			try
			{
				App.ErrorMessage.Clear();
				if (Post != null)
				{
					int idTarefa = EnviarTarefaCasoExista(Post);
					Post.DataHorarioDispositivo = DateTime.UtcNow;
					Post.Avaliacao.Unidade = idTarefa > 0 ? idTarefa.ToString() : Post.Avaliacao.Unidade;
					SyncAvaliacaoRisco Objeto = MapeamentoIndividualService.Post(App.URLServidor + "AvaliacaoRisco/Sincronizar", App.TokenAutenticacao, Post);
					App.PermissoesTelasAlteradas = AuxiliarGeral.VerificarAlteracaoPermissoes(Objeto.Permissoes);

					// Maintenance counts as finished, not as an error, and the maintenance message
					// goes to App.StatusMessageManutencao.
					if (Objeto.StatusCode == 51)
					{
						App.ServidorEmManutencao = true;
						App.StatusMessageManutencao = Objeto.StatusMessage;
						SyncIndividualFinish?.Invoke(Objeto);
					}
					else if (App.PermissoesTelasAlteradas.Contains("TAREFA") || App.PermissoesTelasAlteradas.Contains("CARACTERIZACAO"))
					{
						SyncIndividualFinish?.Invoke(Objeto);
						return;
					}
					else
					{
						var listaErros = RetornarMensagemErroSincronismo(Objeto);

						if (listaErros.Count > 0)
							SyncIndividualErro?.Invoke("", listaErros);
						else
							SyncIndividualFinish?.Invoke(Objeto);
					}
				}
			}
			catch (Exception e)
			{
				// Logging is skipped when the maintenance flag was set earlier in this call, for
				// example by a handler throwing after a status 51 reply.
				if (!App.ServidorEmManutencao)
					AuxiliarGeral.SalvarLogErroBanco($"{ e.InnerException?.ToString() } Versao aplicativo: { CrossDeviceInfo.Current.AppVersion }", horaInicio, "AvaliacaoRisco");

				// Prefers the inner exception's short Message, unlike SyncGeral, which shows its
				// full ToString.
				SyncIndividualErro?.Invoke("", new List<string> { e.InnerException?.Message ?? e.Message });
			}
		}

		/// <summary>
		/// Returns the server OID of the task stored under this mobile id with type 1, after
		/// sending it and its characterization; returns 0 when no such unit exists or the server
		/// status is not 0. Exceptions are not caught here and reach the caller's catch.
		/// </summary>
		public int EnviarTarefaCasoExista(SyncAvaliacaoRisco Post)
		{
			App.ServidorEmManutencao = false;
			var UnidadeEncontrada = UnidadeRepository.RetornarUnidadePorMobileETipo(Post.Avaliacao.Unidade, 1);
			if (UnidadeEncontrada != null)
			{
				// The unit's Caracterizacao may hold either a mobile id or a server OID, so both
				// are tried in that order.
				TarefaCaracterizacao TarefaCaracterizacao = TarefaCaracterizacaoRepository.Get().Where(x => x.MobileID == UnidadeEncontrada.Caracterizacao).FirstOrDefault();
				if (TarefaCaracterizacao == null)
					TarefaCaracterizacao = TarefaCaracterizacaoRepository.Get().Where(x => x.OID.ToString() == UnidadeEncontrada.Caracterizacao).FirstOrDefault();

				// The characterization is sent only when it has no server OID yet but has a mobile
				// id; if none was found, null OID compared to 0 is false, so null is sent.
				SELSAVIOTarefa Post2 = new SELSAVIOTarefa()
				{
					Tarefa = UnidadeEncontrada,
					Caracterizacao = TarefaCaracterizacao?.OID == 0 && !string.IsNullOrEmpty(TarefaCaracterizacao.MobileID) ? TarefaCaracterizacao : null,
					Username = App.UsuarioLogado.UserName
				};

				var Result = SELSAVIOTarefaService.Post(App.URLServidor + "Tarefa/Sincronizar", App.TokenAutenticacao, Post2);

				// On success the local unit takes the server's OID and characterization before
				// saving, so later lookups find it by its server id.
				if (Result.StatusCode == 0)
				{
					UnidadeEncontrada.OID = Result.Tarefa.OID;
					UnidadeEncontrada.Caracterizacao = Result.Tarefa.Caracterizacao;
					UnidadeRepository.Update(UnidadeEncontrada);
					TarefaCaracterizacaoRepository.AlterarComMobile(Result.Caracterizacao);
					return Result.Tarefa.OID;
				}
			}
			return 0;
		}


		/// <summary>
		/// Turns a reply into user messages: 51 sets the maintenance flag and returns its message,
		/// a negative status returns its message or "Erro a ser traduzido" when empty, and 0 or any
		/// other positive status returns an empty list, meaning success. For example -3 with an
		/// empty message yields ["Erro a ser traduzido"].
		/// </summary>
		public List<string> RetornarMensagemErroSincronismo(SyncAvaliacaoRisco Objeto)
		{
			List<string> Erros = new List<string>();

			if (Objeto.StatusCode == 51)
			{
				App.ServidorEmManutencao = true;
				Erros.Add(Objeto.StatusMessage);
			}
			else if (Objeto.StatusCode < 0 && !string.IsNullOrEmpty(Objeto.StatusMessage))
			{
				Erros.Add(Objeto.StatusMessage);
			}
			else if (Objeto.StatusCode < 0)
			{
				Erros.Add("Erro a ser traduzido");
			}

			return Erros;
		}

		/// <summary>
		/// Same flow as SincronismoIndividual for a task posted directly, without the step that
		/// first resolves the owning task.
		/// </summary>
		public void SincronismoIndividualSELSAVIOTarefa(SELSAVIOTarefa Post)
		{
			App.ServidorEmManutencao = false;
			App.PermissoesTelasAlteradas.Clear();
			DateTime horaInicio = DateTime.Now;
			try
			{
				App.ErrorMessage.Clear();
				if (Post != null)
				{
					SELSAVIOTarefa Objeto = SELSAVIOTarefaService.Post(App.URLServidor + "Tarefa/Sincronizar", App.TokenAutenticacao, Post);
					App.PermissoesTelasAlteradas = AuxiliarGeral.VerificarAlteracaoPermissoes(Objeto.Permissoes);

					if (Objeto.StatusCode == 51)
					{
						App.ServidorEmManutencao = true;
						App.StatusMessageManutencao = Objeto.StatusMessage;
						SyncIndividualFinish?.Invoke(Objeto);
					}
					else if (App.PermissoesTelasAlteradas.Contains("TAREFA") || App.PermissoesTelasAlteradas.Contains("CARACTERIZACAO"))
					{
						SyncIndividualFinish?.Invoke(Objeto);
						return;
					}
					else
					{
						var listaErros = RetornarMensagemErroSincronismoRLAPA(Objeto);

						if (listaErros.Count > 0)
							SyncIndividualErro?.Invoke("", listaErros);
						else
							SyncIndividualFinish?.Invoke(Objeto);
					}
				}
			}
			catch (Exception e)
			{
				AuxiliarGeral.SalvarLogErroBanco($"{ e.InnerException?.ToString() } Versao aplicativo: { CrossDeviceInfo.Current.AppVersion }", horaInicio, "Tarefas");

				// The error text goes in Mensagem with an empty list, unlike
				// SincronismoIndividual, so handlers must check both parameters.
				SyncIndividualErro?.Invoke(e.Message, new List<string> { });
			}

		}

		/// <summary>
		/// Has no 51 branch because the caller handles that status before calling it.
		/// </summary>
		public List<string> RetornarMensagemErroSincronismoRLAPA(SELSAVIOTarefa Objeto)
		{
			List<string> Erros = new List<string>();

			if (Objeto.StatusCode < 0 && !string.IsNullOrEmpty(Objeto.StatusMessage))
			{
				Erros.Add(Objeto.StatusMessage);
			}
			else if (Objeto.StatusCode < 0)
			{
				Erros.Add("Erro a ser traduzido");
			}

			return Erros;
		}

		/// <summary>
		/// Unlike the other individual syncs, no permission check is made, so
		/// PermissoesTelasAlteradas stays empty after the reset.
		/// </summary>
		public void SincronismoIndividualLOTO(MapaLOTO Post)
		{
			DateTime horaInicio = DateTime.UtcNow;
			App.ServidorEmManutencao = false;
			App.PermissoesTelasAlteradas.Clear();
			try
			{
				App.ErrorMessage.Clear();
				if (Post != null)
				{
					Post.DataHorarioDispositivo = DateTime.UtcNow;

					MapaLOTO Objeto = LOTOService.Post(App.URLServidor + "LOTO/SincronizarMapa", App.TokenAutenticacao, Post);

					if (Objeto.StatusCode == 51)
					{
						App.ServidorEmManutencao = true;
						App.StatusMessageManutencao = Objeto.StatusMessage;
						SyncIndividualFinish?.Invoke(Objeto);
					}
					else
					{
						// Resolves to the MapaLOTO overload.
						List<string> listaErros = RetornarMensagemErroSincronismo(Objeto);
						if (listaErros.Count > 0)
							SyncIndividualErro?.Invoke("", listaErros);
						else
							SyncIndividualFinish?.Invoke(Objeto);
					}
				}
			}
			catch (Exception e)
			{
				if (!App.ServidorEmManutencao)
					AuxiliarGeral.SalvarLogErroBanco($"{ e.InnerException?.ToString() } Versao aplicativo: { CrossDeviceInfo.Current.AppVersion }", horaInicio, "LOTO");

				SyncIndividualErro?.Invoke("", new List<string> { e.InnerException?.Message ?? e.Message });
			}

		}

		/// <summary>
		/// Same status mapping as the SyncAvaliacaoRisco overload, including setting the
		/// maintenance flag on 51.
		/// </summary>
		public List<string> RetornarMensagemErroSincronismo(MapaLOTO Objeto)
		{
			List<string> Erros = new List<string>();

			if (Objeto.StatusCode == 51)
			{
				App.ServidorEmManutencao = true;
				Erros.Add(Objeto.StatusMessage);
			}
			else if (Objeto.StatusCode < 0 && !string.IsNullOrEmpty(Objeto.StatusMessage))
			{
				Erros.Add(Objeto.StatusMessage);
			}
			else if (Objeto.StatusCode < 0)
			{
				Erros.Add("Erro a ser traduzido");
			}

			return Erros;
		}

		/// <summary>
		/// Posts a batch of sequences; e.g. sending OIDs 1, 2, 3 and getting back 1 without a
		/// message, 2 with one and no entry for 3 marks only 1 as sent.
		/// </summary>
		public void SincronismoIndividualUnidadeSequencia(List<UnidadeSequencia> Post)
		{
			App.ServidorEmManutencao = false;
			App.PermissoesTelasAlteradas.Clear();
			DateTime horaInicio = DateTime.Now;
			try
			{
				App.ErrorMessage.Clear();
				if (Post != null)
				{
					var Objeto = UnidadeSequenciaService.Post(App.URLServidor + "Unidade/Sequenciar", App.TokenAutenticacao, Post);
					// Only the sequences the reply carries without a message (such as NOTSYNCED) are
					// marked sent; the others, and all of them if the post throws, stay pending.
					var Aceitas = Post.Where(x => Objeto.Any(y => y.OID == x.OID && string.IsNullOrEmpty(y.Message))).ToList();
					if (Aceitas.Count > 0)
						UnidadeSequenciaRepository.AtualizarSequenciasParaEnviado(Aceitas);
					// Raised with the full reply even when some sequences were rejected; no error
					// event reports rejections.
					SyncIndividualFinish?.Invoke(Objeto);
				}
			}
			catch (Exception e)
			{
				AuxiliarGeral.SalvarLogErroBanco($"{ e.InnerException?.ToString() } Versao aplicativo: { CrossDeviceInfo.Current.AppVersion }", horaInicio, "SyncIndividual UnidadeSeq");

				SyncIndividualErro?.Invoke(e.Message, new List<string> { });
			}

		}
		#endregion

        /// <summary>
        /// Signature of SyncAlterarMsg, which carries only the text to show.
        /// </summary>
        public delegate void AlterarMensagem(string Mensagem);
        /// <summary>
        /// Shared by SyncStarted, SyncFininshed and SyncError, which pass the service as sender.
        /// </summary>
        public delegate void SyncDelegate(object sender, SyncEventArgs e);
    }
}
