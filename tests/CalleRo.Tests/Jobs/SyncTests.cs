/*
 * End-to-end tests of the sync cycle, driven through the AppTeste harness: signing in and waiting
 * for the first sync, uploading records created offline, and handling server answers such as
 * inconsistencies, maintenance, a rejected user and changed permissions. Some tests call
 * SyncControl.DoInserts directly to check how downloaded lists are merged into local storage.
 * Every read of UI objects or app state that the test needs goes through Laco.Invocar on the
 * platform loop, and waits are done by polling. Tests that leave data behind call
 * AppTeste.DispositivoNovo in a finally block, so later tests start from a new device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Callero.Service;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.Modalidades;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Enums;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.MapeamentoTab;
using CalleRo.Tests.Suporte;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class SyncTests
    {
        /// <summary>
        /// Polls the condition every 100 ms for up to 20 seconds. On timeout it throws with a
        /// description of the current screen, so a failing wait shows what was displayed instead.
        /// </summary>
        static void Esperar(Func<bool> condicao)
        {
            var relogio = Stopwatch.StartNew();
            // The condition is evaluated on the platform loop because it usually reads
            // Xamarin.Forms objects.
            while (!AppTeste.Plataforma.Laco.Invocar(condicao))
            {
                if (relogio.Elapsed > TimeSpan.FromSeconds(20))
                    throw new TimeoutException("condition not met:\n" + AppTeste.Tela.Descrever());
                Thread.Sleep(100);
            }
            // Once the condition holds, this lets pending UI work finish before the caller
            // asserts.
            AppTeste.Aguardar();
        }

        /// <summary>Signs in as rlapa and waits for the sync the sign-in starts to be stored.</summary>
        static void Entrar()
        {
            AppTeste.Logar("rlapa", "rlapa123");
            // Both flags must be clear: App.AtualizaDados and the sync bar's isSyncEnabled. A sync
            // that is still storing data fails the first check even after the bar has stopped.
            Esperar(() => !App.AtualizaDados && !((SyncControl)AppTeste.Tela.Achar("SyncServiceControl")).isSyncEnabled);
        }

        /// <summary>
        /// Runs f on the platform loop and returns its result to the test thread.
        /// </summary>
        static T Na<T>(Func<T> f) => AppTeste.Plataforma.Laco.Invocar(f);

        static string Texto(string nome) => Na(() => ((Label)AppTeste.Tela.Achar(nome)).Text);

        /// <summary>
        /// Presence in the current screen counts as visible.
        /// </summary>
        static bool Visivel(string nome) => AppTeste.Tela.Achar(nome) != null;

        /// <summary>Taps the sync bar and waits until it shows the end of the run (completed or error).</summary>
        static void Sincronizar()
        {
            AppTeste.Tela.Tocar("STSinc");
            // Unlike Entrar, this waits only on the sync bar, so it returns after the run reaches
            // either its completed or its error state.
            Esperar(() => !((SyncControl)AppTeste.Tela.Achar("SyncServiceControl")).isSyncEnabled);
        }

        /// <summary>A new assessment made on the device for the given unit key (task OID or MobileID).</summary>
        static Mapeamento AvaliacaoNova(string unidade)
        {
            // The hazard fields are copied from the first assessment that has a server OID, so the
            // seed must contain at least one; First throws otherwise.
            var molde = MapeamentoRepository.GetAll().First(m => m.OIDMapeamento > 0);
            // Each call gets two new GUIDs, so repeated calls create separate records.
            // StatusRegistro.NovoOuAtualizado is what places the record among the pending items
            // that GetMapeamentoForPost returns.
            var nova = new Mapeamento
            {
                Unidade = unidade,
                MobileID_Mapeamento = Guid.NewGuid().ToString(),
                MobileID_Avaliacao = Guid.NewGuid().ToString(),
                EventoIndesejado = molde.EventoIndesejado,
                CondicaoPerigosa = molde.CondicaoPerigosa,
                Probabilidade = molde.Probabilidade,
                Severidade = molde.Severidade,
                Temporalidade = molde.Temporalidade,
                SYNC_DATE_Mapeamento = DateTime.UtcNow,
                SYNC_DATE_Avaliacao = DateTime.UtcNow,
                StatusRegistro = StatusRegistro.NovoOuAtualizado
            };
            MapeamentoRepository.Insert(nova);
            return nova;
        }

        [Fact]
        public void J06_SyncAfterSignInFillsTheHomePage()
        {
            Entrar();

            // The status label only has to start with the completed text, so extra text after it
            // is allowed.
            Assert.StartsWith(LangHelperPCL.GetText("lblSyncCompleted"), Texto("lblStatusSync"));
            var topo = UnidadeRepository.RetornarUnidadeNivel(1);
            Assert.NotEmpty(topo);
            // Linha returns a negative index when the description is not a row of LvUnidades.
            Assert.True(AppTeste.Linha("LvUnidades", topo.First().Descricao) >= 0);
        }

        [Fact]
        public void J06_RecordsMadeOnTheDeviceGoUpAndComeBackWithServerIds()
        {
            Entrar();
            // A new task type and a task of that type, as TarefaPrincipalPage stores them offline, and an error log.
            var texto = "Tarefa " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var tipo = new TarefaCaracterizacao
            {
                Descricao_ptBR = texto, Descricao_enUS = texto, Descricao_esES = texto, Descricao_itIT = texto, Descricao_ruRU = texto, Descricao_skSK = texto, Descricao_zhHans = texto,
                SYNC_DATE = DateTime.UtcNow, NovoRegistro = true, MobileID = Guid.NewGuid().ToString()
            };
            Assert.True(TarefaCaracterizacaoRepository.InserirTarefa(tipo));
            // The new task is placed under the first stored unit whose Tipo is 100.
            var setor = UnidadeRepository.GetUnidade().First(u => u.Tipo == 100);
            // OID 0 with NovoRegistro set marks the task as device-made. Caracterizacao holds the
            // type's MobileID until the sync replaces it with the server OID, as checked further
            // down.
            var tarefa = new Unidade
            {
                OID = 0, Tipo = 1, Descricao = texto, Superior = setor.OID, SYNC_DATE = DateTime.UtcNow.ToString("o"), Ambientes = "",
                MobileID = Guid.NewGuid().ToString(), Caracterizacao = tipo.MobileID, NumeroPessoas = 2, UsuarioCadastro = App.UsuarioLogado.UserName, NovoRegistro = true
            };
            UnidadeRepository.Insert(tarefa);
            // An error log is queued as well, so the same run also has to upload and clear the
            // logs. An empty string from RetornarDetalhesParaUpload means none are left.
            LogAuxiliar.InserirErro(new Exception("falha de teste"), "SyncTests");

            Sincronizar();

            var tipoLocal = TarefaCaracterizacaoRepository.GetByMobileId(tipo.MobileID);
            Assert.True(tipoLocal.OID > 0);
            Assert.False(tipoLocal.NovoRegistro);
            var tarefaLocal = UnidadeRepository.Get().Single(u => u.MobileID == tarefa.MobileID);
            Assert.True(tarefaLocal.OID > 0);
            Assert.Equal(tipoLocal.OID.ToString(), tarefaLocal.Caracterizacao);
            // Both pending queues must be empty afterwards, so nothing would be sent a second
            // time.
            Assert.Empty(UnidadeRepository.GetTarefaForPost());
            Assert.Empty(TarefaCaracterizacaoRepository.GetNovosRegistros());
            Assert.Equal("", LogAuxiliar.RetornarDetalhesParaUpload());
        }

        [Fact]
        public void J07_ErrorAreaListsTheInconsistenciesTheServerReturned()
        {
            try
            {
                Entrar();
                var semUnidade = Guid.NewGuid().ToString();
                // A random GUID as the unit key matches no unit, so the server reports this
                // assessment back as an inconsistency.
                AvaliacaoNova(semUnidade);

                Sincronizar();
                Esperar(() => Visivel("STErro"));
                AppTeste.Tela.Tocar("STErro");
                AppTeste.Aguardar();

                AppTeste.Ate<LogErrosSyncPage>();
                Assert.IsType<LogErrosSyncPage>(AppTeste.Topo());
                // The title count must match the number of entries in App.ErrorMessage.
                Assert.Equal($"Erros ({App.ErrorMessage.Count})", Texto("lblTitulo"));
                // The rejected unit key must appear somewhere in the rendered error list.
                Assert.Contains(semUnidade, AppTeste.Tela.Descrever());
            }
            finally
            {
                // Resetting the device drops the rejected assessment, which would otherwise stay
                // pending for later tests.
                AppTeste.DispositivoNovo();
            }
        }

        [Theory]
        [InlineData(false, "InternetON", "connection_on.png")]
        [InlineData(true, "InternetOFF", "connection_off.png")]
        public void J08_ConnectionIconFollowsTheMenuSwitch(bool desligar, string mensagem, string icone)
        {
            try
            {
                Entrar();
                // Only the offline case flips the menu switch; the online case keeps the default
                // state.
                if (desligar)
                {
                    AppTeste.Tela.Tocar("btnMenu");
                    AppTeste.Tela.Tocar("SwitchInternet");
                    AppTeste.Tela.Tocar("stkBtnInicio");
                    AppTeste.Aguardar();
                }
                // Down the hierarchy to an assessment of a task: the page with the connection icon.
                var avaliacao = MapeamentoRepository.GetAll().First(m => m.OIDMapeamento > 0);
                var caminho = new List<Unidade>();
                // Walks up from the assessment's unit through Superior until it reaches a Nivel 1
                // unit, inserting each one at the front. A task at Nivel 3 therefore gives [level
                // 1, level 2, task], which is the order in which the rows are tapped.
                for (var u = UnidadeRepository.GetUnidadeByOID(int.Parse(avaliacao.Unidade)); u != null; u = u.Nivel > 1 ? UnidadeRepository.RetornarSuperiorPorOID(u.Superior) : null)
                    caminho.Insert(0, u);
                foreach (var u in caminho)
                {
                    // Units of Tipo 1 are listed in lvTarefas; every other level is listed in
                    // LvUnidades.
                    var lista = u.Tipo == 1 ? "lvTarefas" : "LvUnidades";
                    AppTeste.Tela.TocarLinha(lista, AppTeste.Linha(lista, u.Descricao));
                    AppTeste.Aguardar();
                }
                AppTeste.Tela.TocarLinha("lvMapeamentos", 0);
                AppTeste.Aguardar();

                AppTeste.Ate<DetalheMapeamentoPage>();
                Assert.IsType<DetalheMapeamentoPage>(AppTeste.Topo());
                // The icon's file name is read on the loop, and the cast expects a
                // FileImageSource.
                Assert.Equal(icone, Na(() => ((FileImageSource)((Image)AppTeste.Tela.Achar("imgConectividade")).Source).File));
                AppTeste.Tela.Tocar("imgConectividade");
                // Tapping the icon shows an alert with the localized text for the current
                // connection state.
                Assert.Equal(LangHelperPCL.GetText(mensagem), AppTeste.Dialogo().Alerta.Message);
                AppTeste.Tela.Ok();
            }
            finally
            {
                // Restores the simulated connection and rechecks it on the loop, so later tests
                // run online even if an assertion fails.
                App.SimularNetDesligada = false;
                AppTeste.Plataforma.Laco.Invocar(() => InternetAuxiliar.CheckarConexao());
            }
        }

        [Theory]
        [InlineData(0, "nova")]
        [InlineData(-1, "velha")]
        public void DoInserts_ReplacesARecordOnlyWithACopyThatIsNotOlder(int dias, string esperada)
        {
            try
            {
                Entrar();
                var barra = (SyncControl)AppTeste.Tela.Achar("SyncServiceControl");
                // The base date lies three days back, so adding a negative number of days still
                // gives a valid earlier timestamp.
                var data = DateTime.UtcNow.AddDays(-3);
                // Builds a download that carries a single Ambiente with the fixed OID 990001, the
                // given description and the given SYNC_DATE. WCM is set to an empty instance.
                SyncDownload Com(string descricao, DateTime quando) => new SyncDownload
                {
                    SELSAVIO = new SELSAVIOGeral { Ambientes = new List<Ambiente> { new Ambiente { OID = 990001, Descricao_ptBR = descricao, Descricao_enUS = descricao, SYNC_DATE = quando.ToString("o") } } },
                    WCM = new WCMGeral()
                };

                // The first copy stores "velha". The second copy is dated data plus dias: with 0
                // it has the same time and replaces the first, giving "nova"; with -1 it is a day
                // older and the stored "velha" stays.
                AppTeste.Plataforma.Laco.Invocar(() => barra.DoInserts(Com("velha", data)));
                AppTeste.Plataforma.Laco.Invocar(() => barra.DoInserts(Com("nova", data.AddDays(dias))));

                var guardados = AmbienteRepository.Get().Where(a => a.OID == 990001).ToList();
                // In both cases only one row remains for the OID, so an update never adds a
                // duplicate.
                Assert.Single(guardados);
                Assert.Equal(esperada, guardados[0].Descricao_ptBR);
            }
            finally
            {
                AppTeste.DispositivoNovo();
            }
        }

        [Theory]
        [InlineData("Unidade")]
        [InlineData("Ambiente")]
        [InlineData("OrigemPerigo")]
        [InlineData("CondicaoOperacao")]
        public void DoInserts_RemovesWhatTheServerMarksDeleted(string lista)
        {
            try
            {
                Entrar();
                var barra = (SyncControl)AppTeste.Tela.Achar("SyncServiceControl");
                var topo = UnidadeRepository.RetornarUnidadeNivel(1).First();
                var agora = DateTime.UtcNow.ToString("o");
                // Only the list named by the parameter is filled, and the others are null, so each
                // case checks one list without the others affecting it.
                SyncDownload Com(string acao) => new SyncDownload
                {
                    Unidades = lista != "Unidade" ? null : new List<Unidade> { new Unidade { OID = 990002, Descricao = "Setor de teste", Tipo = 0, Nivel = 2, Superior = topo.OID, SYNC_DATE = agora, Acao = acao } },
                    // Lookup lists the user picks from on MapeamentoPage.
                    SELSAVIO = new SELSAVIOGeral
                    {
                        Ambientes = lista != "Ambiente" ? null : new List<Ambiente> { new Ambiente { OID = 990002, Descricao_ptBR = "Ambiente de teste", SYNC_DATE = agora, Acao = acao } },
                        OrigensPerigo = lista != "OrigemPerigo" ? null : new List<OrigensPerigo> { new OrigensPerigo { OID = 990002, Descricao_ptBR = "Origem de teste", SYNC_DATE = agora, Acao = acao } },
                        CondicoesOperacao = lista != "CondicaoOperacao" ? null : new List<CondicoesOperacao> { new CondicoesOperacao { OID = 990002, Descricao_ptBR = "Condição de teste", SYNC_DATE = agora, Acao = acao } },
                    },
                    WCM = new WCMGeral()
                };
                // Looks in all four repositories, so the same check works whichever list the case
                // fills.
                bool Guardado() => UnidadeRepository.RetornarSuperiorPorOID(990002) != null || AmbienteRepository.Get().Any(a => a.OID == 990002)
                    || OrigensPerigoRepository.Get().Any(o => o.OID == 990002) || CondicoesOperacaoRepository.Get().Any(c => c.OID == 990002);

                // A null Acao stores the record, and Acao "D" must then remove it.
                AppTeste.Plataforma.Laco.Invocar(() => barra.DoInserts(Com(null)));
                Assert.True(Guardado());
                AppTeste.Plataforma.Laco.Invocar(() => barra.DoInserts(Com("D")));
                Assert.False(Guardado());
            }
            finally
            {
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void Status51_ShowsTheMaintenancePopupAndStoresNothing()
        {
            try
            {
                // The server is started with maintenance flags and a message, and it is disposed
                // when the block ends.
                using (var emManutencao = new Servidor("--Manutencao true --MensagemManutencao Janela-de-manutencao"))
                {
                    // A new device is needed so the maintenance answer arrives on a device that
                    // has no data yet.
                    AppTeste.DispositivoNovo();
                    AppTeste.Logar("rlapa", "rlapa123", emManutencao);
                    Esperar(() => Visivel("PopUpInfo"));

                    Assert.True(App.ServidorEmManutencao);
                    Assert.Contains("Janela-de-manutencao", Texto("lblInfo"));
                    Assert.Empty(UnidadeRepository.RetornarUnidadeNivel(1));
                    // No last-sync date may be recorded after the maintenance answer.
                    Assert.Null(DependencyService.Get<ISyncDate>().LeUltimoSync());

                    // The answer ends the run: no further sync is chained.
                    var novas = 0;
                    ((SyncControl)AppTeste.Tela.Achar("SyncServiceControl")).StartSyncEvent += () => novas++;
                    // The test subscribes, then waits a second; any sync started afterwards would
                    // increment the counter.
                    Thread.Sleep(1000);
                    AppTeste.Aguardar();
                    Assert.Equal(0, novas);
                }
            }
            finally
            {
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void NegativeStatus_IsASyncErrorAndKeepsTheLastSyncTime()
        {
            Entrar();
            var anterior = App.UltimaSync;
            // Takes the real upload payload and only changes the username, so the server's refusal
            // is about the user.
            var envio = AuxiliarGeral.GetDadosParaEnvio();
            envio.Username = "outro";
            string erro = null;
            var servico = new SyncService();
            // Both events set erro so the wait ends either way. A finished run leaves "finished",
            // which fails the Contains check below.
            servico.SyncError += (s, e) => erro = e.ResultResponse;
            servico.SyncFininshed += (s, e) => erro = "finished";
            servico.SetDataToPost(envio);

            // SyncGeral returns before the answer arrives, so the result is awaited by polling.
            servico.SyncGeral();
            Esperar(() => erro != null);

            Assert.Contains("outro", erro);
            // The stored UltimaSync must still equal the value held before the failed run.
            Assert.Equal(anterior, Convert.ToDateTime(DependencyService.Get<IDisco>().RetornaDisco("UltimaSync")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ChangedPermissions_ShowTheNoticeAndSignOut(bool telaRetirada)
        {
            Entrar();
            // Both branches make the device's permissions differ from the server's: one adds a
            // screen the server does not send, the other toggles Criar on TAREFA.
            if (telaRetirada)
                // A screen the device holds and the server no longer sends.
                App.UsuarioLogado.Permissoes.Add(new CalleRo.Domain.Entidades.GenericaModalidade.Permissao { Tela = "LOTO", Navegar = true });
            else
            {
                var tarefa = App.UsuarioLogado.Permissoes.First(p => p.Tela == "TAREFA");
                tarefa.Criar = !tarefa.Criar;
            }

            Sincronizar();
            Esperar(() => Visivel("PopUpInfo"));
            Assert.Equal(LangHelperPCL.GetText("lblPermissoesAlteradas"), Texto("lblInfo"));

            // Dismissing the notice signs the user out and leads to LoginPage.
            AppTeste.Tela.Tocar("PopUpInfo");
            AppTeste.Aguardar();
            AppTeste.Ate<CalleRo.LoginPage>();
            Assert.IsType<CalleRo.LoginPage>(AppTeste.Topo());
        }

        [Fact]
        public void Upload_AsksForChangesFromTwoMinutesBeforeTheLastSync()
        {
            Entrar();

            // Confirms that the sign-in sync has just set UltimaSync, between five minutes ago and
            // one minute from now.
            Assert.InRange(App.UltimaSync, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
            // The payload asks for changes starting two minutes before the last sync; for example,
            // a last sync at 10:00 gives 09:58.
            Assert.Equal(App.UltimaSync.AddMinutes(-2), AuxiliarGeral.GetDadosParaEnvio().UltimoSync);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SentAssessment_IsMarkedSynchronisedUnlessTheServerRejectsIt(bool unidadeConhecida)
        {
            try
            {
                Entrar();
                var tarefa = UnidadeRepository.GetTarefa().First(t => t.OID > 0);
                // A known task OID gives an assessment the server accepts, and a random GUID gives
                // one it rejects.
                var nova = AvaliacaoNova(unidadeConhecida ? tarefa.OID.ToString() : Guid.NewGuid().ToString());

                Sincronizar();

                var pendentes = MapeamentoRepository.GetMapeamentoForPost();
                // The assessment stays pending exactly when it was rejected.
                Assert.Equal(!unidadeConhecida, pendentes.Any(m => m.MobileID_Avaliacao == nova.MobileID_Avaliacao));
                if (unidadeConhecida)
                {
                    var local = MapeamentoRepository.GetAll().Single(m => m.MobileID_Avaliacao == nova.MobileID_Avaliacao);
                    // An accepted assessment gets server OIDs for both the assessment and its
                    // mapping.
                    Assert.True(local.OIDAvaliacao > 0 && local.OIDMapeamento > 0);
                }
            }
            finally
            {
                AppTeste.DispositivoNovo();
            }
        }
    }
}
