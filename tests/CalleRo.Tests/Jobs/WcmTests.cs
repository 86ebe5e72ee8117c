/*
 * UI tests of the WCM screens: browsing the unit hierarchy with risk-class counts, opening
 * processes and tasks, rating hazards, saving with a justification and syncing, and opening
 * assessments from a risk class. Unit-level theories check the risk matrix calculation and the
 * improvement percentage. Entrar starts a new device, signs in and waits for the home list to
 * fill. Garantir reuses the current session when the wcm user and the matrix data are already
 * present. The navigation helpers find rows by description through Linha. UI state is read on the
 * platform loop through Na.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalleRo;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using CalleRo.PCL;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TabsWCM;
using CalleRo.Tests.Suporte;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    /// <summary>J23-J25: WCM hierarchy and processes, task assessment, query by risk class (seed: Planta Modelo > Produção > Estamparia, task "Trocar ferramenta" assessed).</summary>
    public class WcmTests
    {
        /// <summary>
        /// These are the class OIDs compared with ResultadoAssessmentUnidade.Classe and with a
        /// row's RiscoAntesOID and RiscoDepoisOID.
        /// </summary>
        const int Aceitavel = 31, Moderado = 32, Inaceitavel = 33;

        [Fact]
        public void J23_BrowsesUnitsWithRiskClassesDrillsBackAndOpensAProcessWithItsTasks()
        {
            Entrar();

            // The first home row shows one label per risk class, three in total.
            Assert.Equal(3, Faixa(0).Count);
            Abrir("Planta Modelo", "Produção");
            Abrir("Produção", "Estamparia");
            var estamparia = Faixa(Linha("Estamparia"));
            var aceitavel = Na(() => estamparia.Single(l => ((ResultadoAssessmentUnidade)l.Tag).Classe == Aceitavel));
            Assert.True(Na(() => ((ResultadoAssessmentUnidade)aceitavel.Tag).Qtde) >= 1);

            // A class label with a count of zero in the Pintura row opens the process itself, not
            // a list of assessments.
            var semAvaliacoes = Na(() => Faixa(Linha("Pintura")).First(l => ((ResultadoAssessmentUnidade)l.Tag).Qtde == 0).Text);
            AppTeste.Tela.TocarNaLinha("LVEstrutura", Linha("Pintura"), semAvaliacoes);
            Esperar(() => AppTeste.Topo() is ProcessoWCM p && p.Tarefas?.Count > 0);
            Assert.Equal(new[] { "Pintar peças" }, Na(() => ((ProcessoWCM)AppTeste.Topo()).Tarefas.Select(t => t.Descricao).ToList()));
            AppTeste.Tela.Voltar();
            Esperar(() => AppTeste.Topo() is InicioPageWCM);

            // Tapping the first breadcrumb goes back to the top level, which leaves a single entry
            // in stNavegacao.
            AppTeste.Tela.Tocar("Planta Modelo > ");
            Esperar(() => Unidades().Contains("Manutenção"));
            Assert.Single(Na(() => ((StackLayout)Inicio().FindByName("stNavegacao")).Children));

            Abrir("Produção", "Estamparia");
            var processo = AbrirProcesso("Estamparia");
            var tarefa = Na(() => processo.Tarefas.Single(t => t.Descricao == "Trocar ferramenta").TarefaWCM);
            Assert.Equal(80, tarefa.PercentualMelhoria);
        }

        [Fact]
        public void J24_AssessesAHazardSavesTheTaskTotalsAndTheNextSyncSendsIt()
        {
            // A dedicated server is used so that the second device below sees what this device
            // uploaded.
            using var servidor = new Servidor();
            Entrar(servidor);
            Abrir("Planta Modelo", "Produção");
            Abrir("Produção", "Estamparia");
            var processo = AbrirProcesso("Estamparia");
            var riscos = AbrirTarefa(processo, "Trocar ferramenta");
            AppTeste.Tela.Tocar("btnSalvar");

            var linha = Na(() => riscos.wcmAssesments.FindIndex(x => x.DescricaoPerigo == "Corte"));
            var corte = Na(() => riscos.wcmAssesments[linha]);
            // BTAplicavel marks the Corte hazard as applicable before it can be rated.
            AppTeste.Tela.TocarNaLinha("LvRiscos", linha, "BTAplicavel");
            Esperar(() => corte.Aplicavel && AppTeste.Topo() == riscos);
            Avaliar(linha, "PBAntes", "Média");
            Avaliar(linha, "SVAntes", "Grave");
            Avaliar(linha, "PBDepois", "Baixa");
            Avaliar(linha, "SVDepois", "Grave");
            // Média with Grave before gives Inaceitavel, and Baixa with Grave after gives
            // Aceitavel.
            Assert.Equal((Inaceitavel, Aceitavel), Na(() => (corte.RiscoAntesOID, corte.RiscoDepoisOID)));

            // Saving a changed rating first asks for a justification on
            // JustificativaAlteracaoPage.
            AppTeste.Tela.Tocar("btnSalvar");
            Esperar(() => AppTeste.Topo() is JustificativaAlteracaoPage);
            AppTeste.Tela.Digitar("txtJustificativa", "Corte na troca de ferramenta");
            AppTeste.Tela.Tocar("btnSalvar");
            Esperar(() => AppTeste.Topo() == processo);
            var tarefa = Na(() => processo.Tarefas.Single(t => t.Descricao == "Trocar ferramenta").TarefaWCM);
            // The improvement follows from the totals: (40 - 10) / 40 = 75 %.
            Assert.Equal((40, 10, 25, 5, 75.0), (tarefa.RiscoTotalAntes, tarefa.RiscoTotalDepois, tarefa.MaiorRiscoAntes, tarefa.MaiorRiscoDepois, tarefa.PercentualMelhoria));

            AppTeste.Tela.Voltar();
            Esperar(() => AppTeste.Topo() is InicioPageWCM);
            AppTeste.Tela.Tocar("STSinc");
            // The sync is over when the app reports it idle and the home list is enabled again.
            Esperar(() => !App.Sincronizando && Inicio().FindByName<ListView>("LVEstrutura").IsEnabled);
            Assert.Empty(App.ErrorMessage);

            // A new device signed in to the same server gets the assessment back.
            Entrar(servidor);
            Abrir("Planta Modelo", "Produção");
            Abrir("Produção", "Estamparia");
            var classe = Na(() => Faixa(Linha("Estamparia")).Select(l => (ResultadoAssessmentUnidade)l.Tag).Single(r => r.Classe == Aceitavel));
            // The Aceitavel count for Estamparia is now 2, which includes the uploaded assessment.
            Assert.Equal(2, classe.Qtde);
            Assert.Equal(75, Na(() => TarefaWCMRepository.RetornarPorOID("101").PercentualMelhoria));
        }

        [Fact]
        public void J25_ARiskClassWithAssessmentsListsThemAndOpensOneOnItsRiskTab()
        {
            Entrar();
            // A class label in the top row with at least one assessment opens
            // ConsultaAssessmentPage.
            var comAvaliacoes = Na(() => Faixa(0).First(l => ((ResultadoAssessmentUnidade)l.Tag).Qtde > 0).Text);

            AppTeste.Tela.TocarNaLinha("LVEstrutura", 0, comAvaliacoes);
            Esperar(() => AppTeste.Topo() is ConsultaAssessmentPage c && c.AssessmentConsultList.Count > 0
                          && c.FindByName<ListView>("listviewAssessment").IsVisible);
            AppTeste.Tela.TocarLinha("listviewAssessment", 0);

            Esperar(() => AppTeste.Topo() is WCMRiscosPage p && p.wcmAssesments?.Count > 0);
            var avaliacao = Na(() => (AvaliacaoWCM)AppTeste.Topo().Parent);
            // The assessment opens on its Risco tab, which must be the current page of the
            // AvaliacaoWCM parent.
            Assert.Same(Na(() => avaliacao.FindByName("Risco")), Na(() => avaliacao.CurrentPage));
        }

        [Fact]
        public void J25_ARiskClassWithoutAssessmentsOpensItsUnitAndASyncStaysThere()
        {
            Entrar();
            Abrir("Planta Modelo", "Produção");
            // A class label with no assessments drills into the unit instead, showing its
            // children.
            var semAvaliacoes = Na(() => Faixa(Linha("Produção")).First(l => ((ResultadoAssessmentUnidade)l.Tag).Qtde == 0).Text);
            AppTeste.Tela.TocarNaLinha("LVEstrutura", Linha("Produção"), semAvaliacoes);
            Esperar(() => Unidades().Contains("Estamparia"));

            AppTeste.Tela.Tocar("STSinc");
            Esperar(() => !App.Sincronizando && Inicio().FindByName<ListView>("LVEstrutura").IsEnabled);

            // After the sync the list still shows Produção's children, and no other level.
            Assert.Equal(new[] { "Estamparia", "Pintura" }, Na(() => Unidades()));
        }

        [Theory]
        [InlineData(1, 1, true, 1, Aceitavel)]
        [InlineData(1, 5, true, 5, Aceitavel)]
        [InlineData(3, 3, true, 9, Moderado)]
        [InlineData(3, 5, true, 15, Inaceitavel)]
        [InlineData(5, 5, true, 25, Inaceitavel)]
        [InlineData(3, 3, false, 9, 0)]
        public void RiskIsTheWcmMatrixClassOfProbabilityTimesSeverityAndNeedsBoth(double probabilidade, double severidade, bool severidadeEscolhida, double total, int risco)
        {
            // The calculation looks classes up in the stored matrix, so that data must be on the
            // device.
            Garantir();
            var linha = new GridRiscoWCM
            {
                ProbabilidadeAntesOID = 12, ProbabilidadeAntesPeso = probabilidade,
                SeveridadeAntesOID = severidadeEscolhida ? 23 : 0, SeveridadeAntesPeso = severidade
            };

            // The void call is wrapped in a lambda that returns true to fit Na's Func<T>.
            Na(() => { new WCMRiscosPage().RealizarCalculoRisco(linha); return true; });

            Assert.Equal((total, risco), (linha.TotalAntes, linha.RiscoAntesOID));
            Assert.Equal((0.0, 0), (linha.TotalDepois, linha.RiscoDepoisOID));
        }

        [Theory]
        [InlineData(25, 5, 80)]
        [InlineData(7, 4, 42)]
        [InlineData(10, 0, 100)]
        [InlineData(5, 5, 0)]
        [InlineData(3, 5, 0)]
        [InlineData(0, 0, 0)]
        public void ImprovementIsTheTruncatedShareOfTheTotalRiskRemoved(int antes, int depois, double percentual)
        {
            Garantir();
            // The assessment is built on unit 101 only so that the method can be called.
            var avaliacao = Na(() => new AvaliacaoWCM(UnidadeRepository.RetornarUnidadePorID(101), "", null));

            Assert.Equal(percentual, avaliacao.CalcularPorcentagemMelhoria(antes, depois));
        }

        [Fact]
        public void WeightedVariablesAreNotTakenUntilEveryOneHasAnOption()
        {
            // The wcmopcoes user's matrix uses weighted variables, and picking a rating opens
            // ComboCategoriaPage.
            Entrar("wcmopcoes", "opcoes123");
            Abrir("Planta Modelo", "Produção");
            Abrir("Produção", "Estamparia");
            var riscos = AbrirTarefa(AbrirProcesso("Estamparia"), "Trocar ferramenta");
            AppTeste.Tela.Tocar("btnSalvar");
            var linha = Na(() => riscos.wcmAssesments.FindIndex(x => x.Aplicavel));

            AppTeste.Tela.TocarNaLinha("LvRiscos", linha, "PBAntes");
            Esperar(() => AppTeste.Topo() is ComboCategoriaPage);
            // Saving with variables still unset shows an alert and keeps the picker open.
            AppTeste.Tela.Tocar("Salvar");

            Assert.Equal("Preencha todas as variaveis", AppTeste.Dialogo().Alerta.Message);
            AppTeste.Tela.Ok();
            AppTeste.Ate<ComboCategoriaPage>();
            Assert.IsType<ComboCategoriaPage>(AppTeste.Topo());
        }

        [Fact]
        public void WithoutWcmAssessmentCreateOrEditTheTaskCannotBeEditedOrRated()
        {
            // Copies the seed, gives the wcm user the default permissions with Criar and Editar
            // turned off for WCMASSESSMENT, writes the result to a temp file and starts a server
            // with it.
            var semente = JObject.Parse(File.ReadAllText(Path.Combine(Servidor.Raiz(), "stubs", "Server", "seed.json")));
            var wcm = semente["Usuarios"].Single(u => (string)u["UserName"] == "wcm");
            var permissoes = (JArray)semente["PermissoesPadrao"].DeepClone();
            var tela = permissoes.Single(p => (string)p["Tela"] == "WCMASSESSMENT");
            tela["Criar"] = false;
            tela["Editar"] = false;
            wcm["Permissoes"] = permissoes;
            var arquivo = Path.Combine(Path.GetTempPath(), $"seed-wcm-sem-permissao-{Guid.NewGuid():N}.json");
            File.WriteAllText(arquivo, semente.ToString());
            using var servidor = new Servidor($"--Seed \"{arquivo}\"");

            Entrar(servidor);
            Abrir("Planta Modelo", "Produção");
            Abrir("Produção", "Estamparia");
            var riscos = AbrirTarefa(AbrirProcesso("Estamparia"), "Trocar ferramenta");

            // The parent page shows no toolbar items.
            Assert.Empty(Na(() => riscos.Parent is Page p ? p.ToolbarItems.ToList() : null));
            // The harness throws when asked to tap a disabled element, so the rating cells must be
            // disabled.
            var erro = Assert.Throws<InvalidOperationException>(() => AppTeste.Tela.TocarNaLinha("LvRiscos", 0, "PBAntes"));
            Assert.Contains("disabled", erro.Message);
            Assert.Same(riscos, AppTeste.Topo());
        }

        #region Support

        static T Na<T>(Func<T> funcao) => AppTeste.Plataforma.Laco.Invocar(funcao);

        /// <summary>
        /// Waits for up to 20 seconds. Unlike the SyncTests version, it lets the UI settle before
        /// each 50 ms sleep, not after the condition holds.
        /// </summary>
        static void Esperar(Func<bool> condicao)
        {
            var fim = DateTime.UtcNow.AddSeconds(20);
            while (!Na(condicao))
            {
                if (DateTime.UtcNow > fim)
                    throw new TimeoutException("waited in vain on:\n" + AppTeste.Tela.Descrever());
                AppTeste.Aguardar();
                Thread.Sleep(50);
            }
        }

        static InicioPageWCM Inicio() => (InicioPageWCM)AppTeste.Topo();

        /// <summary>Signs in on a new device and waits until the first sync has filled the home list.</summary>
        static void Entrar(Servidor servidor = null) => Entrar("wcm", "wcm123", servidor);

        /// <summary>
        /// Each call starts from a new device, so any earlier session and data are gone.
        /// </summary>
        static void Entrar(string usuario, string senha, Servidor servidor = null)
        {
            AppTeste.DispositivoNovo();
            AppTeste.Logar(usuario, senha, servidor);
            // The home list counts as ready only when the app is not syncing, LVEstrutura is
            // enabled and Unidades has rows.
            Esperar(() => AppTeste.Topo() is InicioPageWCM p && !App.Sincronizando
                          && p.FindByName<ListView>("LVEstrutura").IsEnabled && p.Unidades?.Count > 0);
        }

        /// <summary>Signed in as wcm with the WCM data on the device (for the rules).</summary>
        static void Garantir()
        {
            // Signs in again only if another user, or no user, is signed in, or if the matrix
            // lookup finds no rows.
            if (App.UsuarioLogado?.UserName != "wcm" || Na(() => MatrizRiscoRepository.RetornarMatrizTipoMetodo(3, 3).Count) == 0)
                Entrar();
        }

        static List<string> Unidades() => Inicio().Unidades.Select(u => u.Descricao).ToList();

        /// <summary>
        /// Returns -1 when no row has that description.
        /// </summary>
        static int Linha(string descricao) => Na(() => Unidades().IndexOf(descricao));

        static void Abrir(string unidade, string filho)
        {
            AppTeste.Tela.TocarLinha("LVEstrutura", Linha(unidade));
            // The tap is done once the child unit appears in the list.
            Esperar(() => AppTeste.Topo() is InicioPageWCM && Unidades().Contains(filho));
        }

        static ProcessoWCM AbrirProcesso(string processo)
        {
            AppTeste.Tela.TocarLinha("LVEstrutura", Linha(processo));
            Esperar(() => AppTeste.Topo() is ProcessoWCM p && p.Tarefas?.Count > 0);
            return (ProcessoWCM)AppTeste.Topo();
        }

        static WCMRiscosPage AbrirTarefa(ProcessoWCM processo, string tarefa)
        {
            // The tapped row index is the task's position in processo.Tarefas.
            AppTeste.Tela.TocarLinha("LVTarefa", Na(() => processo.Tarefas.FindIndex(t => t.Descricao == tarefa)));
            Esperar(() => AppTeste.Topo() is DetalheWCMPage);
            // Opens the Risco tab of the task detail and waits until its hazard rows are loaded.
            AppTeste.Tela.Tocar("Risco");
            Esperar(() => AppTeste.Topo() is WCMRiscosPage p && p.wcmAssesments?.Count > 0);
            return (WCMRiscosPage)AppTeste.Topo();
        }

        /// <summary>The risk-class labels of a home list row.</summary>
        static List<CalleRoLabel> Faixa(int linha) => Na(() =>
        {
            // Expects the cell to hold exactly one CalleRoStackLayout wrapping a single
            // StackLayout of labels. Single throws if the template differs.
            var celula = (ViewCell)((ITemplatedItemsView<Cell>)Inicio().FindByName<ListView>("LVEstrutura")).TemplatedItems[linha];
            var faixa = ((StackLayout)celula.View).Children.OfType<CalleRoStackLayout>().Single();
            return ((StackLayout)faixa.Children.Single()).Children.Cast<CalleRoLabel>().ToList();
        });

        /// <summary>Taps the rating in the hazard row and picks the matrix class by name.</summary>
        static void Avaliar(int linha, string rotulo, string classe)
        {
            // The page is kept so the wait below can confirm the picker returned to it.
            var riscos = AppTeste.Topo();
            AppTeste.Tela.TocarNaLinha("LvRiscos", linha, rotulo);
            Esperar(() => AppTeste.Topo() is ComboListPage);
            // The picker's items are read as MatrizRisco, and the one whose Descricao equals the
            // class name is tapped.
            var itens = Na(() => ((IEnumerable)AppTeste.Topo().FindByName<ListView>("lstItens").ItemsSource).Cast<MatrizRisco>().ToList());
            AppTeste.Tela.TocarLinha("lstItens", itens.FindIndex(m => m.Descricao == classe));
            Esperar(() => AppTeste.Topo() == riscos);
        }

        #endregion
    }
}
