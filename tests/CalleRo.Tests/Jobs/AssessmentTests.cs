/*
 * Covers recording a risk assessment with two kinds of tests: jobs that drive the app's pages by
 * control name through the test harness and then read back what the repositories stored, and rule
 * tests that call the validation and calculation helpers directly. Every read or change of app
 * state goes through Na, and every wait goes through Esperar, which polls with a 20-second limit.
 * Jobs that cut connectivity, use a server of their own or edit stored rows restore connectivity
 * and reset the device in finally blocks. Rule tests make sure a configuration is on the device
 * once, through ComConfiguracao, and swap the login's variables only for the length of one call,
 * through ComVariaveis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Enums;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Auxiliar.ControleMapAuxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.MapeamentoTab;
using CalleRo.Tests.Suporte;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    /// <summary>J15-J18: a risk assessment recorded on DetalheMapeamentoPage, its controls, evidence photos and change justification.</summary>
    public class AssessmentTests
    {
        #region Helpers

        /// <summary>
        /// Hands the function to the harness's Invocar and returns its value. Repository queries,
        /// page lookups and helper calls in this class all go through it, so app state is touched
        /// by one route only.
        /// </summary>
        static T Na<T>(Func<T> f) => AppTeste.Plataforma.Laco.Invocar(f);

        /// <summary>
        /// Returns as soon as the condition holds. A condition that is already true returns after
        /// one check and no sleep.
        /// </summary>
        static void Esperar(Func<bool> condicao)
        {
            // The stopwatch starts before the first check, so the 20-second budget also counts the
            // time the condition itself takes to evaluate.
            var relogio = Stopwatch.StartNew();
            while (!Na(condicao))
            {
                // The limit is checked only after a failed check. The exception carries the screen
                // description, so a stuck job reports what was showing at the time.
                if (relogio.Elapsed > TimeSpan.FromSeconds(20))
                    throw new TimeoutException("condition not met:\n" + AppTeste.Tela.Descrever());
                // With 50 ms between checks, the 20-second window allows at most about 400 checks.
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until a page of type T is on top.</summary>
        static void Ate<T>() => Esperar(() => AppTeste.Topo() is T);

        /// <summary>Signs in as rlapa and waits for the sync the sign-in starts.</summary>
        static void Entrar(Servidor servidor = null)
        {
            // Signing in starts a sync. The wait on the next line holds until App.AtualizaDados is
            // false and the SyncServiceControl reports that sync is off, so no job starts
            // navigating while data is still arriving.
            AppTeste.Logar("rlapa", "rlapa123", servidor);
            // The control is found by name on the current screen and cast to SyncControl so its
            // isSyncEnabled flag can be read.
            Esperar(() => !App.AtualizaDados && !((SyncControl)AppTeste.Tela.Achar("SyncServiceControl")).isSyncEnabled);
            // An explicit connectivity check, followed by the wait for App.Internet, makes each
            // job begin online, even after a job that called SemInternet.
            Na(() => { InternetAuxiliar.CheckarConexao(); return 0; });
            Esperar(() => App.Internet);
        }

        /// <summary>Taps the row of a list on the page on top whose text contains the given text.</summary>
        static void TocarLinha(string lista, string texto) => AppTeste.Tela.TocarLinha(lista, AppTeste.Linha(lista, texto));

        /// <summary>
        /// Taps the control with this name on the page that is on top.
        /// </summary>
        static void Tocar(string nome) => AppTeste.Tela.Tocar(nome);

        /// <summary>From the task's list: edits the synced "Prensamento" assessment, changes its temporality and saves, up to the justification page.</summary>
        static void MudarTemporalidadeDoPrensamento()
        {
            // Opens the stored assessment whose row text contains "Prensamento" in the task's
            // list.
            TocarLinha("lvMapeamentos", "Prensamento");
            Ate<DetalheMapeamentoPage>();
            // As in the other jobs that edit a stored assessment, btnSalvar is tapped once before
            // any field is changed.
            Tocar("btnSalvar");
            // Tapping the temporality frame changes the value. Saving a changed, synced assessment
            // is what leads to JustificativaAlteracaoPage rather than back to the list.
            Tocar("frmTemporalidade");
            Tocar("btnSalvar");
            Ate<JustificativaAlteracaoPage>();
        }

        /// <summary>InicioPage -> Planta Modelo > Produção > Estamparia -> the task's ListaMapeamentos.</summary>
        static void AbrirTarefa(string tarefa)
        {
            // Each row tap goes down one level of the unit tree in LvUnidades. The rows are
            // matched by contained text, so the names must stay unique within each level.
            TocarLinha("LvUnidades", "Planta Modelo");
            TocarLinha("LvUnidades", "Produção");
            TocarLinha("LvUnidades", "Estamparia");
            // The task is picked from lvTarefas by its description. J15's local-task theory passes
            // the description of a task it inserted itself.
            TocarLinha("lvTarefas", tarefa);
            // Callers tap lvMapeamentos or BtnNovo next, so the wait makes sure the list page is
            // on top first.
            Ate<ListaMapeamentos>();
        }

        static void NovaAvaliacao()
        {
            // BtnNovo on ListaMapeamentos opens the detail page for a new assessment.
            Tocar("BtnNovo");
            Ate<DetalheMapeamentoPage>();
        }

        /// <summary>MapeamentoPage: every field, hazard condition / event / injury through ComboListPage.</summary>
        static void Mapear(string circunstancias)
        {
            // The mapping fields are edited on MapeamentoPage, reached through BTNEditarMap on the
            // detail page.
            Tocar("BTNEditarMap");
            Ate<MapeamentoPage>();
            // Every picker takes its first entry (index 0), so the job depends only on the seed
            // having at least one option in each.
            AppTeste.Tela.Escolher("PKAmbiente", 0);
            AppTeste.Tela.Escolher("PKCondicaoOperacao", 0);
            AppTeste.Tela.Escolher("PKIncidencia", 0);
            // The circumstances text is the job's unique key; Gravado later looks the stored row
            // up by it.
            AppTeste.Tela.Digitar("TXTCircunstancias", circunstancias);
            AppTeste.Tela.Escolher("PKOrigemCondicao", 0);
            // These three fields open ComboListPage. Each row tap returns to MapeamentoPage, and
            // the loop waits for that return before it opens the next field.
            foreach (var (campo, valor) in new[] { ("PKCondicaoPerigosa", "Partes móveis expostas"), ("PKAEventoIndesejado", "Prensamento"), ("PKLesao", "Amputação") })
            {
                Tocar(campo);
                TocarLinha("ListaItens", valor);
                Ate<MapeamentoPage>();
            }
            // btnVoltar brings the mapping back to the detail page, where the rating and saving
            // continue.
            Tocar("btnVoltar");
            Ate<DetalheMapeamentoPage>();
        }

        /// <summary>Direct mode: the value label opens ComboVariaveisAvaliacao, its button the list of values.</summary>
        static void Avaliar(string rotulo, string botao, string valor)
        {
            // Tapping the value label opens ComboVariaveisAvaliacao. The button there opens the
            // list of values as lstItens.
            Tocar(rotulo);
            Ate<ComboVariaveisAvaliacao>();
            Tocar(botao);
            // The value is picked by contained text. The wait that follows makes sure the list has
            // closed back to the combo page before btnVoltar is tapped.
            TocarLinha("lstItens", valor);
            Ate<ComboVariaveisAvaliacao>();
            Tocar("btnVoltar");
            Ate<DetalheMapeamentoPage>();
        }

        static void Salvar()
        {
            // The wait holds until ListaMapeamentos is on top. A save that is refused and leaves
            // the detail page showing therefore surfaces as a TimeoutException after 20 seconds.
            Tocar("btnSalvar");
            Ate<ListaMapeamentos>();
        }

        /// <summary>
        /// Single throws when no stored row, or more than one, has the text. Jobs build the text
        /// with a new Guid so it matches only the row they created.
        /// </summary>
        static Mapeamento Gravado(string circunstancias) =>
            Na(() => MapeamentoRepository.GetAll().Single(m => m.Circunstancias == circunstancias));

        /// <summary>
        /// The control must be a Label; any other control type makes the cast throw.
        /// </summary>
        static string Rotulo(string nome) => Na(() => ((Label)AppTeste.Tela.Achar(nome)).Text);

        /// <summary>A photo file for the camera / gallery stand-in.</summary>
        static string Foto()
        {
            // Each call writes to the same temporary file, overwriting it with the same 64×48
            // picture. J17 checks that size after the photo comes back from the server.
            var arquivo = Path.Combine(Path.GetTempPath(), "callero-test-foto.png");
            using (var imagem = new SKBitmap(64, 48))
            {
                imagem.Erase(SKColors.OrangeRed);
                // The bitmap is encoded as PNG at quality 100, and the bytes are written in one
                // call.
                File.WriteAllBytes(arquivo, SKImage.FromBitmap(imagem).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            return arquivo;
        }

        /// <summary>Makes the connectivity probe fail (no server at that port) and lets the app see it.</summary>
        static void SemInternet()
        {
            // The connectivity probe reads this host from the environment, so pointing it at port
            // 1 on loopback makes it fail.
            Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", "127.0.0.1:1");
            // The probe is run once by hand so the app sees the change now, then the wait holds
            // until App.Internet reads false.
            Na(() => { InternetAuxiliar.CheckarConexao(); return 0; });
            Esperar(() => !App.Internet);
        }

        static void ComInternet()
        {
            // Connectivity is restored to the shared server's host and port, even in jobs that
            // signed in to a server of their own.
            Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", Servidor.Compartilhado.HostPorta);
            Na(() => { InternetAuxiliar.CheckarConexao(); return 0; });
            Esperar(() => App.Internet);
        }

        /// <summary>A server of its own whose seed has every assessment variable on.</summary>
        static Servidor ServidorComVariaveis() => ServidorComSemente("callero-seed-variaveis.json",
            "\"Exposicao\": false, \"PessoaExposta\": false, \"ConscienciaPerigo\": false, \"EficaciaControle\": false, \"Consequencia\": false, \"Abrangencia\": false",
            "\"Exposicao\": true, \"PessoaExposta\": true, \"ConscienciaPerigo\": true, \"EficaciaControle\": false, \"Consequencia\": true, \"Abrangencia\": true");

        /// <summary>A server of its own on the seed with one text replaced, written to a temporary file of that name.</summary>
        static Servidor ServidorComSemente(string nome, string de, string para)
        {
            // The seed is read from stubs/Server/seed.json under the repository root. If the
            // replaced text does not occur, Replace returns the seed unchanged, and the server
            // starts on the default seed.
            var semente = File.ReadAllText(Path.Combine(Servidor.Raiz(), "stubs", "Server", "seed.json")).Replace(de, para);
            // The same file name always gives the same temporary path, so calls with one name
            // overwrite each other's file.
            var arquivo = Path.Combine(Path.GetTempPath(), nome);
            File.WriteAllText(arquivo, semente);
            // The seed path is quoted so that a temporary folder containing spaces stays a single
            // argument.
            return new Servidor($"--Seed \"{arquivo}\"");
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Checks the online path end to end: a new assessment is saved, sent and stored as
        /// Processado with its server OIDs and the class from the matrix.
        /// </summary>
        [Fact]
        public void J15_NewAssessmentIsSentAndComesBackSynchronisedWithItsMatrixClass()
        {
            // The Guid makes the circumstances unique across runs, so Gravado finds this
            // assessment and no earlier one.
            var circunstancias = "J15 " + Guid.NewGuid();
            Entrar();
            AbrirTarefa("Trocar ferramenta");
            NovaAvaliacao();

            Mapear(circunstancias);
            Avaliar("lblProbabilidade", "btnProbabilidade", "Improvável");
            Avaliar("lblSeveridade", "btnSeveridade", "Grave");
            Avaliar("lblExposicao", "btnExposicao", "Eventual");
            // One tap on the temporality frame turns it to "Futuro", which is stored as 2.
            Tocar("frmTemporalidade");
            Assert.Equal("Futuro", Rotulo("LBLTempo"));
            Salvar();

            var salvo = Gravado(circunstancias);
            // Processado, together with OIDs above zero, shows the assessment was sent and came
            // back from the server rather than only kept on the device.
            Assert.Equal(StatusRegistro.Processado, salvo.StatusRegistro);
            Assert.True(salvo.OIDAvaliacao > 0 && salvo.OIDMapeamento > 0);
            // Traced from the choices made above: Improvável gives 1, Grave gives 3, Eventual
            // gives 1 and Futuro gives 2.
            Assert.Equal((1, 3, 1, 2), (salvo.Probabilidade, salvo.Severidade, salvo.TempoExposicao, salvo.Temporalidade));
            // Improvável × Grave is "Médio" in the seed's P×S matrix.
            Assert.Equal(2, salvo.ClasseRisco);
        }

        [Fact]
        public void J15_SavedWithoutInternetStaysOnTheDeviceForTheNextSync()
        {
            // The text starts with "J15 offline " plus a Guid, so it can never match the online
            // job's rows.
            var circunstancias = "J15 offline " + Guid.NewGuid();
            Entrar();
            AbrirTarefa("Trocar ferramenta");
            // The try begins after sign-in and navigation, so the finally block only undoes what
            // SemInternet and the save changed. It runs even if SemInternet's wait times out.
            try
            {
                SemInternet();
                NovaAvaliacao();
                Mapear(circunstancias);
                Avaliar("lblProbabilidade", "btnProbabilidade", "Possível");
                Avaliar("lblSeveridade", "btnSeveridade", "Leve");
                Salvar();

                var salvo = Gravado(circunstancias);
                // With no connection the row is stored as NovoOuAtualizado and keeps OIDMapeamento
                // 0. Possível is stored as 2 and Leve as 1.
                Assert.Equal(StatusRegistro.NovoOuAtualizado, salvo.StatusRegistro);
                Assert.Equal((0, 2, 1), (salvo.OIDMapeamento, salvo.Probabilidade, salvo.Severidade));
            }
            finally
            {
                // ComInternet waits for App.Internet to be true again, then the device is reset.
                ComInternet();
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void J15_VariableModeRatesThroughTheLoginsVariables()
        {
            // Runs on a server of its own seeded by ServidorComVariaveis. That seed turns on five
            // variables and leaves EficaciaControle off. The using block disposes the server after
            // the finally block resets the device.
            using (var servidor = ServidorComVariaveis())
            {
                try
                {
                    // The device is reset both before signing in to this server and in the finally
                    // block, so this job's use of the server is bracketed on both sides.
                    AppTeste.DispositivoNovo();
                    Entrar(servidor);
                    AbrirTarefa("Trocar ferramenta");
                    NovaAvaliacao();
                    var circunstancias = "J15 variaveis " + Guid.NewGuid();
                    Mapear(circunstancias);

                    // For each rating label, LVItens lists the enabled variables. Each variable
                    // row is matched by a fragment of its name, and its option is then picked in
                    // lstItens.
                    foreach (var (rotulo, escolhas) in new[]
                    {
                        ("lblProbabilidade", new[] { ("Tempo", "Frequente"), ("Pessoas", "3 ou mais"), ("Consci", "Alta") }),
                        ("lblSeveridade", new[] { ("Abrang", "Local"), ("Consequ", "Grave") }),
                    })
                    {
                        Tocar(rotulo);
                        Ate<ComboVariaveisAvaliacao>();
                        foreach (var (variavel, opcao) in escolhas)
                        {
                            TocarLinha("LVItens", variavel);
                            TocarLinha("lstItens", opcao);
                            Ate<ComboVariaveisAvaliacao>();
                        }
                        Tocar("btnVoltar");
                        Ate<DetalheMapeamentoPage>();
                    }
                    Salvar();

                    var salvo = Gravado(circunstancias);
                    Assert.Equal(StatusRegistro.Processado, salvo.StatusRegistro);
                    // Traced from the choices: Frequente gives TempoExposicao 2, "3 ou mais" gives
                    // PessoaExposta 2, Alta gives ConscienciaPerigo 1, Local gives Abrangencia 1
                    // and Grave gives Consequencia 2.
                    Assert.Equal((2, 2, 1, 1, 2), (salvo.TempoExposicao, salvo.PessoaExposta, salvo.ConscienciaPerigo, salvo.Abrangencia, salvo.Consequencia));
                }
                finally
                {
                    AppTeste.DispositivoNovo();
                }
            }
        }

        /// <summary>
        /// Runs twice: once with the task's type still on the device, and once with that type
        /// deleted from the device but still on the server.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J15_AssessmentOfATaskStillOnlyOnTheDeviceSendsTheTaskFirst(bool tipoSoNoServidor)
        {
            // A server of its own: the task it receives stays out of the shared one.
            using (var servidor = new Servidor())
            {
                try
                {
                    // The prefix "J15 tarefa local " is 17 characters, so Substring(18, 8) in the
                    // task name takes the Guid's characters 2 to 9. For a Guid starting
                    // "3f2a9c1e-" this gives "f2a9c1e-", a per-run name that AbrirTarefa can find.
                    var circunstancias = "J15 tarefa local " + Guid.NewGuid();
                    AppTeste.DispositivoNovo();
                    Entrar(servidor);
                    // The task as an offline J12 leaves it: no server OID, known by its MobileID.
                    var tarefa = new Unidade
                    {
                        Tipo = 1, Superior = 10, Nivel = 4, Descricao = "Tarefa local " + circunstancias.Substring(18, 8), MobileID = Guid.NewGuid().ToString(),
                        Caracterizacao = tipoSoNoServidor ? "4" : "2", Ambientes = "1", NumeroPessoas = 1, UsuarioCadastro = "rlapa", NovoRegistro = true, SYNC_DATE = DateTime.UtcNow.ToString("o"),
                    };
                    // Deleting the type, inserting the task and refreshing
                    // UnidadeAuxiliar.TodasUnidades all happen in one Na call, and all before
                    // AbrirTarefa looks for the task.
                    Na(() =>
                    {
                        // A task type the device no longer holds (one the task names, the server still has).
                        if (tipoSoNoServidor)
                            TarefaCaracterizacaoRepository.DeletarComOID(new List<int> { 4 });
                        UnidadeRepository.Insert(tarefa);
                        // As InicioPage does when J12 reports the new task.
                        UnidadeAuxiliar.TodasUnidades = UnidadeRepository.Get();
                        return 0;
                    });
                    // The task is reached through the same unit tree as the seeded tasks, by the
                    // description built above.
                    AbrirTarefa(tarefa.Descricao);
                    NovaAvaliacao();
                    Mapear(circunstancias);
                    Avaliar("lblProbabilidade", "btnProbabilidade", "Provável");
                    Avaliar("lblSeveridade", "btnSeveridade", "Moderada");
                    Salvar();

                    // The task had no OID when it was inserted, so it is found again by its
                    // MobileID and type 1. An OID above zero shows the save sent the task to the
                    // server.
                    var enviada = Na(() => UnidadeRepository.RetornarUnidadePorMobileETipo(tarefa.MobileID, 1));
                    Assert.True(enviada.OID > 0);
                    var salvo = Gravado(circunstancias);
                    // The assessment's Unidade holds the task's server OID as text, not its
                    // MobileID. Provável with Moderada gives class 3.
                    Assert.Equal((enviada.OID.ToString(), StatusRegistro.Processado, 3), (salvo.Unidade, salvo.StatusRegistro, salvo.ClasseRisco));
                }
                finally
                {
                    AppTeste.DispositivoNovo();
                }
            }
        }

        /// <summary>
        /// The search text differs in case from the item: "QUEIM" still finds "Queimadura", and
        /// "choque" finds "Choque elétrico".
        /// </summary>
        [Theory]
        [InlineData("PKAEventoIndesejado", "choque", "Choque elétrico")]
        [InlineData("PKLesao", "QUEIM", "Queimadura")]
        public void J15_TheEventAndInjuryListsFilterBySearchText(string campo, string texto, string achado)
        {
            Entrar();
            AbrirTarefa("Trocar ferramenta");
            NovaAvaliacao();
            Tocar("BTNEditarMap");
            Ate<MapeamentoPage>();
            Tocar(campo);
            Ate<ComboListPage>();

            // The text is typed into TXTBuscarDados, and Aguardar gives the filter time to run
            // before the items are counted.
            AppTeste.Tela.Digitar("TXTBuscarDados", texto);
            AppTeste.Aguardar();

            // ItemsSource is counted through the non-generic IEnumerable, so the test does not
            // depend on the list's item type. Exactly one item must remain after filtering.
            Assert.Equal(1, Na(() => ((System.Collections.IEnumerable)((ListView)AppTeste.Tela.Achar("ListaItens")).ItemsSource).Cast<object>().Count()));
            // Linha gives the index of the row whose text contains the expected item, so 0 means
            // the one remaining row is that item.
            Assert.Equal(0, AppTeste.Linha("ListaItens", achado));
        }

        [Fact]
        public void J16_ChosenControlsWithTheirQualityAreSavedWithTheAssessment()
        {
            // Unique circumstances text for this job, so Gravado and then the controls lookup by
            // OIDAvaliacao reach this assessment only.
            var circunstancias = "J16 " + Guid.NewGuid();
            Entrar();
            AbrirTarefa("Trocar ferramenta");
            NovaAvaliacao();

            // Controls are edited on ControleMapPage. Widgets ending in "#n" belong to the nth
            // control row.
            Tocar("stkControles");
            Ate<ControleMapPage>();
            Tocar("Pk_Controle#0");
            Ate<SelecaoControlePage>();
            // SelecaoControlePage shows LvControles only after it has loaded, so the search waits
            // for the list first.
            Esperar(() => AppTeste.Tela.Achar("LvControles") != null);
            // The fragment "culos" matches "Óculos de segurança" without typing the accented
            // letter.
            AppTeste.Tela.Digitar("SearchBar", "culos");
            TocarLinha("LvControles", "Óculos de segurança");
            Ate<ControleMapPage>();
            Tocar("Btn_Qualidade#0");
            // Quality is picked from lstItens; "Boa" is later stored as Qualidade 1.
            TocarLinha("lstItens", "Boa");
            Ate<ControleMapPage>();
            // A control without its quality is refused.
            Tocar("Pk_Controle#2");
            // Control row 2 is given a control and no quality, to check that leaving the page is
            // refused.
            Esperar(() => AppTeste.Tela.Achar("LvControles") != null);
            TocarLinha("LvControles", "Proteção fixa");
            Ate<ControleMapPage>();
            // Leaving with a quality missing raises an alert whose message mentions "qualidade",
            // and the page stays. After Ok, row 2 is removed, and only then does Voltar reach the
            // detail page.
            AppTeste.Tela.Voltar();
            Assert.Contains("qualidade", AppTeste.Dialogo().Alerta.Message, StringComparison.OrdinalIgnoreCase);
            AppTeste.Tela.Ok();
            Tocar("BtnRemoverControle#2");
            AppTeste.Tela.Voltar();
            Ate<DetalheMapeamentoPage>();
            // The detail page lists each control as a control with text "name [quality]".
            Assert.NotNull(AppTeste.Tela.Achar("Óculos de segurança [Boa]"));

            Mapear(circunstancias);
            Avaliar("lblProbabilidade", "btnProbabilidade", "Possível");
            Avaliar("lblSeveridade", "btnSeveridade", "Moderada");
            Salvar();

            var salvo = Gravado(circunstancias);
            var controles = Na(() => MedidaControleRepository.GetbyAvaliacaoId(salvo.OIDAvaliacao.ToString()));
            var controle = Assert.Single(controles);
            // Only the control with a quality is stored: Controle 2, Qualidade 1, Categoria 1,
            // sent and stored as Processado. The removed row leaves nothing behind.
            Assert.Equal((2, 1, 1, StatusRegistro.Processado), (controle.Controle, controle.Qualidade, controle.Categoria, controle.StatusRegistro));
            Assert.True(controle.OID > 0);
        }

        [Fact]
        public void J16_ChangingTheQualityOfAStoredControlKeepsTheControl()
        {
            Entrar();
            AbrirTarefa("Operar prensa");
            TocarLinha("lvMapeamentos", "Prensamento");
            Ate<DetalheMapeamentoPage>();
            // The edit is started on the stored assessment before its controls are opened, as in
            // MudarTemporalidadeDoPrensamento.
            Tocar("btnSalvar");
            Tocar("stkControles");
            Ate<ControleMapPage>();
            Tocar("Btn_Qualidade#0");
            TocarLinha("lstItens", "Regular");
            Ate<ControleMapPage>();

            AppTeste.Tela.Voltar();

            Ate<DetalheMapeamentoPage>();
            // The same control now shows "[Regular]", so changing the quality kept the control
            // itself.
            Assert.NotNull(AppTeste.Tela.Achar("Luvas de proteção [Regular]"));
        }

        [Fact]
        public void J17_EvidencePhotosAreKeptViewedDeletedAndSentWithTheAssessment()
        {
            var circunstancias = "J17 " + Guid.NewGuid();
            // The photo file is set in the environment before signing in. Both the camera and the
            // gallery options take this picture.
            Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", Foto());
            Entrar();
            AbrirTarefa("Trocar ferramenta");
            NovaAvaliacao();

            // The folder is asked for through IDisco, so the count below looks where the app
            // writes its photos.
            var pasta = Na(() => DependencyService.Get<PCL.Dependency.IDisco>().RetornarPastaRaiz());
            // Counts PNGs named "…_<today>.png", the same pattern J17's replacement job builds.
            // Comparing against the count taken before makes leftover files from earlier runs
            // irrelevant. A run that crosses midnight changes the pattern.
            int Fotos() => Directory.GetFiles(pasta, "*_" + DateTime.Today.ToString("yyyy-MM-dd") + ".png").Length;
            var antes = Fotos();
            // Slot 1 from the camera, slot 2 from the gallery.
            foreach (var (grade, miniatura, origem) in new[] { ("gridEvidencia1", "img_evidencia1", 0), ("gridEvidencia2", "img_evidencia2", 1) })
            {
                // Tapping an empty slot opens a choice dialog. The option index picks where the
                // photo comes from, and the wait holds until the slot's thumbnail appears.
                Tocar(grade);
                AppTeste.Dialogo();
                AppTeste.Tela.Opcao(origem);
                Esperar(() => AppTeste.Tela.Achar(miniatura) != null);
            }
            // Each picked photo adds exactly one file to the folder.
            Assert.Equal(antes + 2, Fotos());

            // The second photo, opened full screen, is deleted.
            Tocar("gridEvidencia2");
            // Tapping a filled slot opens it full screen as imgFull2. BtnDeletar then asks for
            // confirmation.
            Esperar(() => AppTeste.Tela.Achar("imgFull2") != null);
            Tocar("BtnDeletar");
            AppTeste.Dialogo();
            AppTeste.Tela.Ok();
            // Both the thumbnail and the full-screen container absFull must disappear before the
            // job goes on.
            Esperar(() => AppTeste.Tela.Achar("img_evidencia2") == null && AppTeste.Tela.Achar("absFull") == null);

            Mapear(circunstancias);
            Avaliar("lblProbabilidade", "btnProbabilidade", "Possível");
            Avaliar("lblSeveridade", "btnSeveridade", "Leve");
            Salvar();

            var salvo = Gravado(circunstancias);
            // The deleted slot is stored empty. The kept slot is stored as a URL on the server:
            // the scheme, host and port of App.URLLogin, followed by "/files/".
            Assert.True(string.IsNullOrEmpty(salvo.Evidencia2));
            Assert.StartsWith(new Uri(App.URLLogin).GetLeftPart(UriPartial.Authority) + "/files/", salvo.Evidencia1);
            // The photo is downloaded and decoded. A 64×48 result shows the server holds the
            // picture that was sent. .Result blocks until the download ends.
            using (var cliente = new HttpClient())
            using (var imagem = SKBitmap.Decode(cliente.GetByteArrayAsync(salvo.Evidencia1).Result))
                Assert.Equal((64, 48), (imagem.Width, imagem.Height));
        }

        [Fact]
        public void J17_WithoutTheEditRightAStoredPhotoStillOpensFullScreen()
        {
            // The seed edit turns off Editar for the ORLAPAAVALIACAO screen and leaves Criar on.
            // The replaced text must match the seed exactly, or the default seed is used.
            using (var servidor = ServidorComSemente("callero-seed-sem-editar.json",
                "{\"Tela\": \"ORLAPAAVALIACAO\", \"Criar\": true, \"Editar\": true", "{\"Tela\": \"ORLAPAAVALIACAO\", \"Criar\": true, \"Editar\": false"))
            {
                try
                {
                    AppTeste.DispositivoNovo();
                    Entrar(servidor);
                    AbrirTarefa("Operar prensa");
                    TocarLinha("lvMapeamentos", "Prensamento");
                    Ate<DetalheMapeamentoPage>();
                    // The stored photo's thumbnail appears only after loading, so the tap waits
                    // for it.
                    Esperar(() => AppTeste.Tela.Achar("img_evidencia1") != null);

                    Tocar("gridEvidencia1");

                    // The full-screen image opening here shows that viewing does not depend on the
                    // edit right.
                    Esperar(() => AppTeste.Tela.Achar("imgFull1") != null);
                }
                finally
                {
                    AppTeste.DispositivoNovo();
                }
            }
        }

        [Fact]
        public void J17_ReplacingAStoredPhotoAndLeavingWithoutSavingKeepsItsFile()
        {
            Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", Foto());
            Entrar();
            try
            {
                // Assessment 601 as a save without internet leaves it: its photo a file on the device.
                var nome = Guid.NewGuid().ToString("N") + "_" + DateTime.Today.ToString("yyyy-MM-dd") + ".png";
                var pasta = Na(() =>
                {
                    // The photo is saved on the device under this name. Assessment 601's
                    // Evidencia1 is set to the bare file name and marked NovoOuAtualizado, the
                    // state an offline save leaves.
                    DependencyService.Get<PCL.Dependency.IImagem>().SalvarImagem(File.ReadAllBytes(Foto()), nome);
                    var avaliacao = MapeamentoRepository.GetAll().Single(m => m.OIDAvaliacao == 601);
                    avaliacao.Evidencia1 = nome;
                    MapeamentoRepository.AlterarComOID(avaliacao, StatusRegistro.NovoOuAtualizado);
                    return DependencyService.Get<PCL.Dependency.IDisco>().RetornarPastaRaiz();
                });
                AbrirTarefa("Operar prensa");
                TocarLinha("lvMapeamentos", "Prensamento");
                Ate<DetalheMapeamentoPage>();
                Tocar("btnSalvar");
                Tocar("gridEvidencia1");
                Esperar(() => AppTeste.Tela.Achar("imgFull1") != null);
                // BtnAlterarImg offers the same choice dialog. Option 0 takes a new photo, and the
                // wait holds until imgFull1 shows a StreamImageSource, meaning the new picture is
                // held in memory.
                Tocar("BtnAlterarImg");
                AppTeste.Dialogo();
                AppTeste.Tela.Opcao(0);
                Esperar(() => ((Image)AppTeste.Tela.Achar("imgFull1")).Source is StreamImageSource);

                // Leaving through btnVoltar raises a confirmation. After Ok the list page returns
                // without a save.
                Tocar("btnVoltar");
                AppTeste.Dialogo();
                AppTeste.Tela.Ok();
                Ate<ListaMapeamentos>();

                // The stored name is unchanged and its file is still in the folder, so replacing
                // the photo without saving deleted neither.
                Assert.Equal(nome, Na(() => MapeamentoRepository.GetAll().Single(m => m.OIDAvaliacao == 601)).Evidencia1);
                Assert.True(File.Exists(Path.Combine(pasta, nome)));
            }
            finally
            {
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void J18_ChangingASynchronisedAssessmentAsksForAJustificationThatIsSentWithIt()
        {
            // The photo file is set for the justification's evidence button.
            Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", Foto());
            using (var servidor = new Servidor())
            {
                try
                {
                    AppTeste.DispositivoNovo();
                    // Runs on its own server, so the changed assessment 601 and the justification
                    // sent with it stay out of the shared server.
                    Entrar(servidor);
                    AbrirTarefa("Operar prensa");
                    MudarTemporalidadeDoPrensamento();

                    // The justification's text is required.
                    Tocar("btnSalvar");
                    // Saving with an empty justification raises this exact message. After Ok the
                    // page stays, and no justification is stored.
                    Assert.Equal("Preencha a justificativa de alteração", AppTeste.Dialogo().Alerta.Message);
                    AppTeste.Tela.Ok();
                    AppTeste.Ate<JustificativaAlteracaoPage>();
                    Assert.IsType<JustificativaAlteracaoPage>(AppTeste.Topo());
                    Assert.Empty(Na(() => JustificativaAlteracaoRepository.Get()));

                    // After the text is filled in, an evidence photo is attached through the same
                    // choice dialog. The image switching to a source containing "eye.png" marks
                    // the attachment.
                    AppTeste.Tela.Digitar("txtJustificativa", "Prensa recebeu proteção nova");
                    Tocar("btnEvidencia");
                    AppTeste.Dialogo();
                    AppTeste.Tela.Opcao(0);
                    Esperar(() => ((Image)AppTeste.Tela.Achar("imgEvidencia")).Source.ToString().Contains("eye.png"));
                    Tocar("btnSalvar");
                    Ate<ListaMapeamentos>();

                    var justificativa = Assert.Single(Na(() => JustificativaAlteracaoRepository.Get()));
                    // The justification is stored with Tipo 0, refers to assessment "601" and
                    // mapping "501" as text, and is marked Enviado.
                    Assert.Equal(("Prensa recebeu proteção nova", 0, "601", "501", StatusRegistro.Enviado),
                        (justificativa.Descricao, justificativa.Tipo, justificativa.Avaliacao, justificativa.Mapeamento, justificativa.StatusRegistro));
                    // Foto() rewrites the same 64×48 picture, and its bytes are compared with the
                    // file stored on the justification.
                    Assert.Equal(File.ReadAllBytes(Foto()), justificativa.Arquivo);
                    var avaliacao = Na(() => MapeamentoRepository.GetAll().Single(m => m.OIDAvaliacao == 601));
                    // The toggle stored Temporalidade 2, and the assessment itself came back as
                    // Processado.
                    Assert.Equal((2, StatusRegistro.Processado), (avaliacao.Temporalidade, avaliacao.StatusRegistro));
                }
                finally
                {
                    AppTeste.DispositivoNovo();
                }
            }
        }

        [Fact]
        public void J18_AChangeSavedOfflineStoresItsJustificationOnce()
        {
            Entrar();
            AbrirTarefa("Operar prensa");
            try
            {
                SemInternet();
                MudarTemporalidadeDoPrensamento();
                AppTeste.Tela.Digitar("txtJustificativa", "Sem rede na fábrica");
                Tocar("btnSalvar");
                Ate<ListaMapeamentos>();

                // Filtered by this job's text. Exactly one justification must match, which shows
                // the offline save stored it a single time.
                var justificativa = Assert.Single(Na(() => JustificativaAlteracaoRepository.Get()), j => j.Descricao == "Sem rede na fábrica");
                // Without a connection, both the justification and assessment 601 stay
                // NovoOuAtualizado for the next sync.
                Assert.Equal(StatusRegistro.NovoOuAtualizado, justificativa.StatusRegistro);
                Assert.Equal(StatusRegistro.NovoOuAtualizado, Na(() => MapeamentoRepository.GetAll().Single(m => m.OIDAvaliacao == 601)).StatusRegistro);
            }
            finally
            {
                ComInternet();
                AppTeste.DispositivoNovo();
            }
        }

        #endregion

        #region Rules

        /// <summary>The device holds a signed-in user's configuration (variables, control set-up, risk classes).</summary>
        static void ComConfiguracao()
        {
            // A null Plataforma short-circuits before Na is called and means sign-in is needed.
            // Otherwise sign-in happens only when the variables, the control set-up or risk class
            // 3 is missing. So most rule tests reuse the device's state.
            if (AppTeste.Plataforma == null || Na(() => VariaveisRepository.Get() == null || ConfiguracaoControleRepository.GetControles().Count == 0 || ClassesRiscoRepository.GetById(3) == null))
                Entrar();
        }

        /// <summary>Runs the rule with the login's variables set to the given ones, then puts the stored ones back.</summary>
        static T ComVariaveis<T>(string ligadas, Func<T> regra) => Na(() =>
        {
            // The login's variables row is found through the first control set-up. ComConfiguracao
            // has already made sure at least one exists, so First does not throw.
            var original = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().First().VariaveisId);
            // Splitting on commas gives the names to turn on. "" gives one empty entry, so none
            // are on. "Abrangencia,Consequencia" turns on just those two.
            var v = ligadas.Split(',');
            // The stored row is replaced with one carrying the same VariaveisId. Probabilidade,
            // Severidade and ExposicaoTela are always on, and EficaciaControle keeps its default.
            VariaveisRepository.DeleteAll();
            VariaveisRepository.Insert(new Variaveis
            {
                VariaveisId = original.VariaveisId,
                Exposicao = v.Contains("Exposicao"),
                PessoaExposta = v.Contains("PessoaExposta"),
                ConscienciaPerigo = v.Contains("ConscienciaPerigo"),
                Consequencia = v.Contains("Consequencia"),
                Abrangencia = v.Contains("Abrangencia"),
                Probabilidade = true,
                Severidade = true,
                ExposicaoTela = true,
            });
            // The finally block puts the original row back even when the rule throws. Since the
            // whole swap runs inside one Na call, no other access sees the temporary row.
            try
            {
                return regra();
            }
            finally
            {
                VariaveisRepository.DeleteAll();
                VariaveisRepository.Insert(original);
            }
        });

        /// <summary>
        /// Sets every required mapping field to 1 and gives the circumstances a text, so "completa"
        /// with no variables is accepted. Each case then clears or changes one thing.
        /// </summary>
        static MapeamentoSalvar Completo()
        {
            var m = new MapeamentoSalvar();
            m.Mapeamento.Ambiente = 1;
            m.Mapeamento.Incidencia = 1;
            m.Mapeamento.CondicoesOperacao = 1;
            m.Mapeamento.Energia = 1;
            m.Mapeamento.CondicaoPerigosa = 1;
            m.Mapeamento.Circunstancias = "Alimentação manual";
            m.Mapeamento.OrigemPerigo = 1;
            m.Mapeamento.EventoIndesejado = 1;
            m.Mapeamento.LesaoDano = 1;
            return m;
        }

        /// <summary>
        /// With no variables, each cleared field is refused, as is Incidencia 3, while Incidencia 0
        /// is accepted. A control row needs both a control and a quality. Each enabled variable is
        /// refused until its value is set.
        /// </summary>
        [Theory]
        [InlineData("", "completa", false)]
        [InlineData("", "Ambiente", true)]
        [InlineData("", "Energia", true)]
        [InlineData("", "CondicoesOperacao", true)]
        [InlineData("", "CondicaoPerigosa", true)]
        [InlineData("", "Circunstancias", true)]
        [InlineData("", "OrigemPerigo", true)]
        [InlineData("", "EventoIndesejado", true)]
        [InlineData("", "LesaoDano", true)]
        [InlineData("", "Incidencia=3", true)]
        [InlineData("", "Incidencia=0", false)]
        [InlineData("", "controle sem qualidade", true)]
        [InlineData("", "qualidade sem controle", true)]
        [InlineData("", "controle com qualidade", false)]
        [InlineData("Abrangencia,Consequencia", "completa", true)]
        [InlineData("Abrangencia,Consequencia", "variaveis de severidade", false)]
        [InlineData("Exposicao", "completa", true)]
        [InlineData("Exposicao", "exposicao quantitativa", false)]
        [InlineData("PessoaExposta,ConscienciaPerigo", "PessoaExposta", true)]
        public void VerificarRegistroErros_RefusesWhatIsMissing(string variaveis, string caso, bool recusada)
        {
            ComConfiguracao();
            var m = Completo();
            switch (caso)
            {
                case "Ambiente": m.Mapeamento.Ambiente = 0; break;
                case "Energia": m.Mapeamento.Energia = 0; break;
                case "CondicoesOperacao": m.Mapeamento.CondicoesOperacao = 0; break;
                case "CondicaoPerigosa": m.Mapeamento.CondicaoPerigosa = 0; break;
                case "Circunstancias": m.Mapeamento.Circunstancias = ""; break;
                case "OrigemPerigo": m.Mapeamento.OrigemPerigo = 0; break;
                case "EventoIndesejado": m.Mapeamento.EventoIndesejado = 0; break;
                case "LesaoDano": m.Mapeamento.LesaoDano = 0; break;
                case "Incidencia=3": m.Mapeamento.Incidencia = 3; break;
                case "Incidencia=0": m.Mapeamento.Incidencia = 0; break;
                case "controle sem qualidade": m.ControlesSelecionados.Add(new MedidaControle { Controle = 1 }); break;
                case "qualidade sem controle": m.ControlesSelecionados.Add(new MedidaControle { Qualidade = 1 }); break;
                case "controle com qualidade": m.ControlesSelecionados.Add(new MedidaControle { Controle = 1, Qualidade = 2 }); break;
                case "variaveis de severidade": m.Mapeamento.Abrangencia = 1; m.Mapeamento.Consequencia = 2; break;
                case "exposicao quantitativa": m.Mapeamento.TipoExposicao = 1; break;
                case "PessoaExposta": m.Mapeamento.ConscienciaPerigo = 1; break;
            }

            // VerificarRegistroErros returns true when it refuses the mapping, so the expected
            // flag is compared directly with its result.
            Assert.Equal(recusada, ComVariaveis(variaveis, () => MapeamentoAuxiliar.VerificarRegistroErros(m)));
        }

        /// <summary>
        /// The expected flag is true when the probability is incomplete. With no variables,
        /// Probabilidade alone decides: 0 is incomplete and 2 is complete. With PessoaExposta and
        /// ConscienciaPerigo on, both must be set. With Exposicao on, TempoExposicao 1 completes it
        /// even with Probabilidade 0, while Probabilidade 3 alone does not.
        /// </summary>
        [Theory]
        [InlineData("", 0, 0, 0, 0, true)]
        [InlineData("", 2, 0, 0, 0, false)]
        [InlineData("PessoaExposta,ConscienciaPerigo", 0, 0, 2, 0, true)]
        [InlineData("PessoaExposta,ConscienciaPerigo", 0, 0, 2, 1, false)]
        [InlineData("Exposicao", 3, 0, 0, 0, true)]
        [InlineData("Exposicao", 0, 1, 0, 0, false)]
        public void VariavelAuxiliar_ProbabilityIsCompleteWhenTheEnabledVariablesAreChosen(string variaveis, int probabilidade, int tempoExposicao, int pessoas, int consciencia, bool incompleta)
        {
            ComConfiguracao();
            // Unidade and CondicaoPerigosa are fixed, so only the rating fields vary between
            // cases.
            var m = new Mapeamento { Unidade = "100", CondicaoPerigosa = 1, Probabilidade = probabilidade, TempoExposicao = tempoExposicao, PessoaExposta = pessoas, ConscienciaPerigo = consciencia };

            Assert.Equal(incompleta, ComVariaveis(variaveis, () => VariavelAuxiliar.ValidarProbabilidade(m)));
        }

        /// <summary>
        /// With no variables, Severidade alone decides. With Abrangencia and Consequencia on, both
        /// must be set, and Severidade 3 does not make up for a missing one. With only Consequencia
        /// on, it alone completes the severity.
        /// </summary>
        [Theory]
        [InlineData("", 0, 0, 0, true)]
        [InlineData("", 3, 0, 0, false)]
        [InlineData("Abrangencia,Consequencia", 3, 1, 0, true)]
        [InlineData("Abrangencia,Consequencia", 0, 1, 2, false)]
        [InlineData("Consequencia", 0, 0, 2, false)]
        public void VariavelAuxiliar_SeverityIsCompleteWhenTheEnabledVariablesAreChosen(string variaveis, int severidade, int abrangencia, int consequencia, bool incompleta)
        {
            ComConfiguracao();
            var m = new Mapeamento { Severidade = severidade, Abrangencia = abrangencia, Consequencia = consequencia };

            Assert.Equal(incompleta, ComVariaveis(variaveis, () => VariavelAuxiliar.ValidarSeveridade(m)));
        }

        /// <summary>Classes "OID:temporality" of a task's assessments -> the task's risk factor (seed classes: weight 1, 2, 3 over 3).</summary>
        [Theory]
        [InlineData("3:1", 1.0)]
        [InlineData("1:1,3:1", 4.0 / 6)]
        [InlineData("1:1,2:1,3:2", 3.0 / 6)]
        [InlineData("3:0,3:2", 0.0)]
        public void AuxiliarCalculo_TaskRiskFactorIsThePresentClassesWeightOverTheirApplicableWeight(string classes, double fator)
        {
            // Traced from the cases: "1:1,3:1" gives (1 + 3) / (2 × 3) = 4/6. In "1:1,2:1,3:2"
            // only the two temporality-1 rows count, giving (1 + 2) / 6 = 0.5. "3:0,3:2" has no
            // temporality-1 row and gives 0.
            ComConfiguracao();
            // Next(9999) yields 0 to 9998, so the task OID falls between 990000 and 999998.
            // Repeated runs rarely reuse one.
            var tarefa = 990000 + new Random().Next(9999);
            var mapeamentos = classes.Split(',').Select(c => new Mapeamento
            {
                Unidade = tarefa.ToString(),
                MobileID_Mapeamento = Guid.NewGuid().ToString(),
                MobileID_Avaliacao = Guid.NewGuid().ToString(),
                ClasseRisco = int.Parse(c.Split(':')[0]),
                Temporalidade = int.Parse(c.Split(':')[1]),
            }).ToList();
            Na(() =>
            {
                // The starting factor of 9 is outside every expected value, so the assertion
                // passes only if the calculation wrote the factor.
                UnidadeRepository.Insert(new Unidade { OID = tarefa, Tipo = 1, Descricao = "Tarefa de cálculo", FatorRiscoPresente = 9 });
                mapeamentos.ForEach(m => MapeamentoRepository.Insert(m));
                return 0;
            });
            try
            {
                // The calculation is given the same list that was inserted, and it writes the
                // factor onto the task with this OID.
                Na(() => { AuxiliarCalculo.ProcessarCalculosFatorRisco(mapeamentos); return 0; });

                // Compared to 6 decimal places, because values such as 4/6 do not end.
                Assert.Equal(fator, Na(() => UnidadeRepository.GetUnidadeByOID(tarefa).FatorRiscoPresente), 6);
            }
            finally
            {
                // The finally block deletes the inserted assessments and the task, by its OID and
                // type 1, even when the assertion fails.
                Na(() =>
                {
                    mapeamentos.ForEach(m => MapeamentoRepository.Delete(m));
                    UnidadeRepository.DeletarComOID(new List<Unidade> { new Unidade { OID = tarefa, Tipo = 1 } });
                    return 0;
                });
            }
        }

        #endregion
    }
}
