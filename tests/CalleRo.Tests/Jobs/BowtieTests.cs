/*
 * Drives the app's Bowtie screens end to end through the AppTeste harness and checks what they
 * show and what reaches the server. It also calls the AuxiliarBowtie grouping and colour helpers
 * and the week calculation directly. The navigation helpers build on each other: AbrirAvaliacao
 * calls AbrirMinhasAcoes, which calls AbrirMenuBowtie, and each step starts from the screen the
 * previous one left on top. Screen reads go through NaTela, which runs the reader on the platform
 * loop, and Esperar polls the harness until a condition holds. The two tests whose posts must be
 * saved start their own Servidor; the other tests pass none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using CalleRo.Domain;
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.Host.Plataforma;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Auxiliar.BowtieAuxiliar;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.BowTiePages;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.Tests.Suporte;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class BowtieTests
    {
        /// <summary>
        /// These are the expected group colours. They are compared as plain strings against
        /// CorFundo and against RetornarCorBowtie's result, so they must stay exactly the values
        /// those helpers return.
        /// </summary>
        const string Vermelho = "#FF5F58", Verde = "#41A141", Cinza = "#BDBDBD";

        /// <summary>Signs in as the seed Bowtie user and opens the menu's Bowtie item (not yet "Minhas ações").</summary>
        static void AbrirMenuBowtie(Servidor servidor)
        {
            var tela = AppTeste.Logar("lotobowtie", "loto123", servidor);
            // The menu refuses to navigate while the sign-in's sync runs.
            for (var i = 0; i < 200 && (tela.Achar("btnMenu") == null || AppTeste.Plataforma.Laco.Invocar(() => CalleRo.PCL.App.Sincronizando)); i++)
                AppTeste.Aguardar();
            // After at most 200 harness pauses the taps go ahead whether or not the sync has
            // ended. The Bowtie item only opens its submenu, and the caller chooses the entry.
            tela.Tocar("btnMenu");
            tela.Tocar("StkBtnBowtie");
        }

        /// <summary>
        /// This continues from AbrirMenuBowtie by tapping the "Minhas ações" entry and waits up to
        /// Esperar's ten seconds for InicioBowtiePage. It gives the harness one more pause before
        /// returning the screen to the caller.
        /// </summary>
        static Tela AbrirMinhasAcoes(Servidor servidor = null)
        {
            AbrirMenuBowtie(servidor);
            AppTeste.Tela.Tocar("stkBtnBowtieMinhaAcoes");
            Esperar(() => AppTeste.Topo() is InicioBowtiePage);
            AppTeste.Aguardar();
            return AppTeste.Tela;
        }

        /// <summary>Opens the task list of the first unit's first bowtie and, from it, the evaluation of the named task.</summary>
        static Tela AbrirAvaliacao(string tarefa, Servidor servidor = null)
        {
            var tela = AbrirMinhasAcoes(servidor);
            // The first tap opens the first unit group and the second opens that unit's first
            // bowtie. Both taps use the same list name because each of these levels names its list
            // ListViewBowtie, as the first J30 test also shows.
            tela.TocarLinha("ListViewBowtie", 0);
            AppTeste.Aguardar();
            tela.TocarLinha("ListViewBowtie", 0);
            Esperar(() => AppTeste.Topo() is BowtieTarefaPage);
            // The row index comes from Tarefas' flattened groups, so it matches the displayed
            // rows. A task name not in the list gives IndexOf -1.
            tela.TocarLinha("lvItens", Tarefas().IndexOf(tarefa));
            Esperar(() => AppTeste.Topo() is BowtieAvaliacaoPage);
            return tela;
        }

        /// <summary>
        /// The condition runs on the test thread between harness pauses for up to ten seconds, then
        /// is asserted once more. A condition that becomes true on the last pause still passes, and
        /// one that never holds fails the test.
        /// </summary>
        static void Esperar(Func<bool> condicao)
        {
            var relogio = Stopwatch.StartNew();
            while (!condicao() && relogio.Elapsed < TimeSpan.FromSeconds(10))
                AppTeste.Aguardar();
            Assert.True(condicao());
        }

        /// <summary>
        /// The element is looked up on the test thread and the reader then runs on the platform
        /// loop, where view properties belong. If no element has that name, the reader receives
        /// null.
        /// </summary>
        static T NaTela<T>(string nome, Func<Element, T> ler)
        {
            var elemento = AppTeste.Tela.Achar(nome);
            return AppTeste.Plataforma.Laco.Invocar(() => ler(elemento));
        }

        /// <summary>The list's groups as "description:count".</summary>
        static List<string> Grupos() =>
            NaTela("ListViewBowtie", e => ((List<BowtieGroup>)((ListView)e).ItemsSource).Select(g => g.Descricao + ":" + g.Quantidade).ToList());

        /// <summary>
        /// The task page's groups are flattened in display order and each row's tarefa is taken, so
        /// list positions equal the row indices TocarLinha expects.
        /// </summary>
        static List<string> Tarefas() =>
            NaTela("lvItens", e => ((IEnumerable<BowtieTarefaPage.BowTieGroupList>)((ListView)e).ItemsSource).SelectMany(g => g).Select(b => b.tarefa).ToList());

        /// <summary>
        /// A Label gives its Text. Any other element is cast to InputView, so this covers entries
        /// and editors but throws for other controls.
        /// </summary>
        static string Texto(string nome) => NaTela(nome, e => e is Label l ? l.Text : ((InputView)e).Text);

        /// <summary>
        /// Reads the bowtie from BowtieService, blocking on the task, so a test can compare the
        /// server's copy after the UI has posted.
        /// </summary>
        static Bowtie NoServidor(int id) => BowtieService.GetBowtieEdit(id).Result;

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, so subtracting it lands on the Sunday on or before the
        /// day. A Wednesday (3) goes back three days, and a Sunday stays where it is.
        /// </summary>
        static DateTime Domingo(DateTime dia) => dia.Date.AddDays(-(int)dia.DayOfWeek);

        [Fact]
        public void J30_MyActionsListTheWeeksPendingActionsByUnitDownToTheTasks()
        {
            var tela = AbrirMinhasAcoes();

            // The header shows a Sunday-to-Saturday week as dd/MM. The test computes the same week
            // from the current clock.
            var domingo = Domingo(DateTime.Now);
            Assert.Equal(domingo.ToString("dd/MM"), Texto("lblDataInicio"));
            Assert.Equal(domingo.AddDays(6).ToString("dd/MM"), Texto("lblDataFim"));
            // This week's pending actions form a single unit group counting 2.
            Assert.Equal(new[] { "Estamparia:2" }, Grupos());

            tela.TocarLinha("ListViewBowtie", 0);
            AppTeste.Aguardar();
            // Ate is given the chance to bring NavegacaoBowtiePage up before the type check. That
            // page lists the unit's bowties under the same list name.
            AppTeste.Ate<NavegacaoBowtiePage>();
            Assert.IsType<NavegacaoBowtiePage>(AppTeste.Topo());
            Assert.Equal(new[] { "Queda de altura:2" }, Grupos());

            tela.TocarLinha("ListViewBowtie", 0);
            Esperar(() => AppTeste.Topo() is BowtieTarefaPage);
            // The bowtie's tasks appear in this order, which the evaluation tests rely on when
            // they look up rows by name.
            Assert.Equal(new[] { "Verificar cinto de segurança", "Verificar linha de vida" }, Tarefas());
        }

        [Fact]
        public void J30_WithoutBowtieAccessTheItemShowsTheAlertAndOpensNothing()
        {
            // The password is changed only after the menu is open. Sign-in therefore succeeded,
            // and only the Bowtie entry's own login uses the changed value.
            AbrirMenuBowtie(null);
            try
            {
                // The Bowtie login is refused (here: the password it sends no longer matches).
                App.UsuarioLogado.PasswordBowtie = "trocada";

                AppTeste.Tela.Tocar("stkBtnBowtieMinhaAcoes");

                Assert.StartsWith("Você não tem acesso", AppTeste.Dialogo().Alerta.Message);
                AppTeste.Tela.Ok();
                // The menu stays open over the home page.
                var detalhe = AppTeste.Plataforma.Laco.Invocar(() => ((NavigationPage)((MasterDetailPage)PlataformaHost.PaginasMostradas()[0]).Detail).CurrentPage);
                // The first shown page is read as the master-detail root. Its detail's current
                // page must still be InicioPage, and no Bowtie login may have been kept.
                Assert.IsType<InicioPage>(detalhe);
                Assert.Null(App.BowtieLogin);
            }
            finally
            {
                // The changed password stays with this device only: the next test starts on a new one.
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void J30_AWeekThatFailsToLoadShowsTheSyncErrorAndNoActions()
        {
            var tela = AbrirMinhasAcoes();
            // The real token is saved and put back in finally because App.BowtieLogin outlives
            // this test.
            var token = App.BowtieLogin.accessToken;
            // The Bowtie token is no longer valid: the server answers 401.
            App.BowtieLogin.accessToken = "expirado";
            try
            {
                // This moves to the next week. The load made with the bad token fails, and the
                // wait ends once the loading grid has gone.
                tela.Tocar("arrow_right.png");
                Esperar(() => tela.Achar("LoadingGrid") == null);

                // Even though loading failed, the header still moves on a week. The sync label
                // shows the translated error and the list has no source at all.
                Assert.Equal(Domingo(DateTime.Now).AddDays(7).ToString("dd/MM"), Texto("lblDataInicio"));
                Assert.Equal(LangHelperPCL.GetText("lblSyncingError"), Texto("LBLSync"));
                Assert.Null(NaTela("ListViewBowtie", e => ((ListView)e).ItemsSource));
            }
            finally
            {
                App.BowtieLogin.accessToken = token;
            }
        }

        [Theory]
        [InlineData("2026-12-14", "2026-12-13")]
        [InlineData("2026-12-13", "2026-12-13")]
        [InlineData("2026-12-19", "2026-12-13")]
        [InlineData("2027-01-01", "2026-12-27")]
        public void J30_TheWeekStartsOnTheSundayOnOrBeforeTheDay(string dia, string domingo)
        {
            // Each case maps a day to the Sunday on or before it, with Sunday passed as the first
            // day of the week. The cases include a Sunday mapping to itself and a day whose Sunday
            // falls in the previous month and year.
            Assert.Equal(DateTime.Parse(domingo), AuxiliarGeral.RetornarSemana(DateTime.Parse(dia), DayOfWeek.Sunday));
        }

        [Fact]
        public void J30_ActionsAreGroupedByUnitWithTheirCount()
        {
            // Every date is a day ahead, so no action is overdue and only conformidade decides
            // each group's colour.
            var futuro = DateTime.Now.AddDays(1);
            var lista = new List<Bowtie>
            {
                new Bowtie { id = 1, unidade = "Pintura", conformidade = 3, data = futuro },
                new Bowtie { id = 2, unidade = "Estamparia", conformidade = 0, data = futuro },
                new Bowtie { id = 3, unidade = "Pintura", conformidade = 2, data = futuro },
            };

            var grupos = AuxiliarBowtie.AgruparBowTieUnidade(lista);

            // Groups keep the order in which each unit first appears, Pintura before Estamparia,
            // and list their bowties' ids. Pintura's 2 beside a 3 gives Vermelho, as in the colour
            // cases below, and Estamparia's single 0 gives Verde.
            Assert.Equal(new[] { "Pintura:2:1,3:" + Vermelho, "Estamparia:1:2:" + Verde },
                grupos.Select(g => $"{g.Descricao}:{g.Quantidade}:{string.Join(",", g.BowTies.Select(b => b.id))}:{g.CorFundo}"));
            // Every group built here carries Tipo 1.
            Assert.All(grupos, g => Assert.Equal(1, g.Tipo));
        }

        /// <summary>
        /// Each case pairs conformidades with day offsets from now, where a negative offset is in
        /// the past. Going by the inline notes, 3 is unanswered, 1 has restrictions, 2 is not
        /// conforming and 0 is conforming. An overdue unanswered action or any 1 or 2 gives
        /// Vermelho, and an empty list gives Cinza.
        /// </summary>
        [Theory]
        [InlineData(new[] { 3 }, new[] { -1 }, Vermelho)]        // unanswered and overdue
        [InlineData(new[] { 3 }, new[] { 1 }, Cinza)]            // unanswered, still to come
        [InlineData(new[] { 1, 3 }, new[] { 1, 1 }, Vermelho)]   // with restrictions
        [InlineData(new[] { 2, 0 }, new[] { 1, 1 }, Vermelho)]   // not conforming outweighs conforming
        [InlineData(new[] { 0, 3 }, new[] { -1, 1 }, Verde)]     // conforming, the rest still to come
        [InlineData(new[] { 0, 3 }, new[] { 1, -1 }, Vermelho)]  // conforming, but one overdue
        [InlineData(new int[0], new int[0], Cinza)]
        public void J30_AUnitsColourFollowsItsWorstAction(int[] conformidades, int[] dias, string cor)
        {
            // dias[i] offsets the date of the i-th action, so both arrays must have the same
            // length.
            var lista = conformidades.Select((c, i) => new Bowtie { conformidade = c, data = DateTime.Now.AddDays(dias[i]) }).ToList();

            Assert.Equal(cor, AuxiliarBowtie.RetornarCorBowtie(lista));
        }

        [Fact]
        public void J31_EvaluatingAnActionPostsItAndUpdatesTheListsUpTheChain()
        {
            // This test has its own server because the post changes bowtie 2 there.
            using (var servidor = new Servidor())
            {
                var tela = AbrirAvaliacao("Verificar linha de vida", servidor);
                tela.Tocar("imgConforme");
                tela.Digitar("TXTAvaliacao", "Linha de vida íntegra");

                // Leaving the form with Voltar is what posts the evaluation. The server is read
                // only once the task page is back on top.
                tela.Voltar();

                Esperar(() => AppTeste.Topo() is BowtieTarefaPage);
                var salvo = NoServidor(2);
                // Conforme is stored as conformidade 0, with the text and concluida set.
                Assert.Equal((0, "Linha de vida íntegra", true), (salvo.conformidade, salvo.avaliacao, salvo.concluida));
                // Conforming and the filter off: it leaves the pending lists.
                Assert.Equal(new[] { "Verificar cinto de segurança" }, Tarefas());
                // Each level on the way back recounts. The bowtie's group and then the unit's
                // group both drop from 2 to 1.
                tela.Voltar();
                AppTeste.Aguardar();
                Assert.Equal(new[] { "Queda de altura:1" }, Grupos());
                tela.Voltar();
                AppTeste.Aguardar();
                Assert.Equal(new[] { "Estamparia:1" }, Grupos());
            }
        }

        [Fact]
        public void J31_ANonConformityCarriesItsActionTreatmentAndPhoto()
        {
            // A small PNG is written to a unique temp path and set in CALLERO_PHOTO_FILE before
            // the photo option is chosen below. The finally clears the variable and deletes the
            // file.
            var foto = Path.Combine(Path.GetTempPath(), "bowtie-foto-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new SKBitmap(40, 30))
            using (var arquivo = File.OpenWrite(foto))
            {
                bitmap.Erase(SKColors.Red);
                bitmap.Encode(arquivo, SKEncodedImageFormat.Png, 100);
            }
            Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", foto);
            try
            {
                using (var servidor = new Servidor())
                {
                    var tela = AbrirAvaliacao("Verificar cinto de segurança", servidor);
                    tela.Tocar("imgNaoConforme");
                    tela.Digitar("TXTAvaliacao", "Cinto rasgado");
                    tela.Digitar("TXTAcaoImediata", "Cinto trocado");
                    // This picks the tratamento at index 2, which the server returns as the string
                    // "2".
                    tela.Escolher("PKTratamento", 2);
                    tela.Digitar("TXTJustificativa", "Substituído");
                    // The responsible list fills after the form opens, so the test waits for items
                    // before tapping the picker.
                    Esperar(() => NaTela("PKResponsavel", e => ((Picker)e).ItemsSource?.Count > 0));
                    tela.Tocar("PKResponsavel");
                    Esperar(() => AppTeste.Topo() is ComboListPage);
                    // The chooser row is found by user name. The picked user's Oid is then read
                    // back from the picker to compare with what the server stores in responsavel.
                    tela.TocarLinha("ListaItens", NaTela("ListaItens", e => ((IEnumerable<Usuario>)((ListView)e).ItemsSource).ToList().FindIndex(u => u.Nome == "Bruno Lima")));
                    Esperar(() => AppTeste.Topo() is BowtieAvaliacaoPage);
                    var responsavel = NaTela("PKResponsavel", e => ((Usuario)((Picker)e).SelectedItem).Oid.ToString());
                    tela.Tocar("imgEvidencia1");
                    // Option 0 of the evidence menu leads to the image editor, and saving there
                    // returns to the form with the photo attached.
                    tela.Opcao(0);
                    Esperar(() => AppTeste.Topo() is EditorImagemPage);
                    tela.Tocar("save.png");
                    Esperar(() => AppTeste.Topo() is BowtieAvaliacaoPage);

                    tela.Voltar();

                    Esperar(() => AppTeste.Topo() is BowtieTarefaPage);
                    var salvo = NoServidor(1);
                    Assert.Equal((2, "Cinto trocado", "2", "Substituído", responsavel), (salvo.conformidade, salvo.PlanoAcao, salvo.tratamento, salvo.Justificativa, salvo.responsavel));
                    // The saved Evidencia1 is a URL, and the test downloads it and expects bytes
                    // back.
                    using (var http = new HttpClient())
                        Assert.NotEmpty(http.GetByteArrayAsync(salvo.Evidencia1).Result);
                    // Not conforming stays in the list, in its place.
                    Assert.Equal(new[] { "Verificar cinto de segurança", "Verificar linha de vida" }, Tarefas());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", null);
                File.Delete(foto);
            }
        }

        /// <summary>
        /// Leaving is silent only when neither an answer nor an evaluation was given. An evaluation
        /// without an answer, or an answer without an evaluation, brings up the unsaved-changes
        /// prompt.
        /// </summary>
        [Theory]
        [InlineData(null, "", false)]
        [InlineData(null, "Avaliado", true)]
        [InlineData("imgNaoConforme", "", true)]
        public void J31_AnAnswerAndAnEvaluationGoTogetherOrTheFormAsksBeforeDiscarding(string resposta, string avaliacao, bool pergunta)
        {
            var tela = AbrirAvaliacao("Verificar cinto de segurança");
            if (resposta != null)
                tela.Tocar(resposta);
            tela.Digitar("TXTAvaliacao", avaliacao);

            tela.Voltar();

            if (pergunta)
            {
                Assert.Equal(LangHelperPCL.GetText("AlteracaoSemSalvar"), AppTeste.Dialogo().Alerta.Message);
                // Cancelling the prompt keeps the form open with the typed text still in it.
                tela.Cancelar();
                AppTeste.Aguardar();
                AppTeste.Ate<BowtieAvaliacaoPage>();
                Assert.IsType<BowtieAvaliacaoPage>(AppTeste.Topo());
                Assert.Equal(avaliacao, Texto("TXTAvaliacao"));
            }
            else
                Esperar(() => AppTeste.Topo() is BowtieTarefaPage);
            // Nothing was posted in any case, so bowtie 1 on the shared server keeps conformidade
            // 3.
            Assert.Equal(3, NoServidor(1).conformidade);
        }

        [Fact]
        public void J31_APostTheServerRefusesShowsTheErrorAndKeepsTheEdits()
        {
            var tela = AbrirAvaliacao("Verificar cinto de segurança");
            tela.Tocar("imgComRestricoes");
            tela.Digitar("TXTAvaliacao", "Costura gasta");
            var token = App.BowtieLogin.accessToken;
            // The token is broken only after the form is filled, so the post made on leaving is
            // refused.
            App.BowtieLogin.accessToken = "expirado";

            tela.Voltar();

            // After OK the form stays open with the typed evaluation, and the server still holds
            // conformidade 3.
            Assert.StartsWith("Aconteceu um erro", AppTeste.Dialogo().Alerta.Message);
            tela.Ok();
            AppTeste.Ate<BowtieAvaliacaoPage>();
            Assert.IsType<BowtieAvaliacaoPage>(AppTeste.Topo());
            Assert.Equal("Costura gasta", Texto("TXTAvaliacao"));
            App.BowtieLogin.accessToken = token;
            Assert.Equal(3, NoServidor(1).conformidade);
        }
    }
}
