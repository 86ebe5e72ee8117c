/*
 * Drives the RLAPA home and task screens through the AppTeste harness and also calls page
 * validation and repositories directly. Every read of pages or repositories goes through NoLaco,
 * so it runs on the platform loop. This file's Esperar also evaluates its condition on that loop
 * and counts a NullReferenceException as not yet true. Entrar signs in and waits for units. Entrar
 * with a server first empties the device, and ComServidorProprio empties it again afterwards. The
 * navigation helpers expect InicioPage on top, because Inicio casts the host's top page to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalleRo;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.MapeamentoTab;
using CalleRo.PCL.Pages.Tarefa;
using CalleRo.Host.Plataforma;
using CalleRo.Tests.Suporte;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    /// <summary>
    /// The RLAPA home (hierarchy, risk-class counters and query), task creation and order,
    /// a task's assessment list, clone and delete. Tests that change server data start their own server.
    /// </summary>
    public class HierarchyTasksTests
    {
        [Fact]
        public void J11_RowsDrillDownToAProcessesTasksAndBackGoesUpALevel()
        {
            Entrar();

            AbrirUnidade("Planta Modelo");
            AbrirUnidade("Produção");
            // Unit rows and task rows are separate lists on the same InicioPage, and EstaEmTarefas
            // tells which one is showing.
            Assert.Contains(NoLaco(() => Inicio().ListaUnidades.Select(u => u.Descricao).ToList()), d => d == "Estamparia");

            AbrirUnidade("Estamparia");
            Assert.True(NoLaco(() => Inicio().EstaEmTarefas));
            Assert.Contains("Operar prensa", Tarefas());
            // While inside Estamparia, the screen description holds "Estamparia > ", and the text
            // is gone again once the home goes back up.
            Assert.Contains("Estamparia > ", AppTeste.Tela.Descrever());

            // Back on the home moves up one level: the task list gives way to Produção's unit rows
            // again.
            AppTeste.Tela.Voltar();
            AppTeste.Aguardar();
            Assert.False(NoLaco(() => Inicio().EstaEmTarefas));
            Assert.Contains(NoLaco(() => Inicio().ListaUnidades.Select(u => u.Descricao).ToList()), d => d == "Pintura");
            Assert.DoesNotContain("Estamparia > ", AppTeste.Tela.Descrever());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J12_NewTaskGoesToTheServerAtOnceOnlineOrWithTheNextSyncOffline(bool online)
        {
            ComServidorProprio(servidor =>
            {
                var tela = Entrar(servidor);
                IrParaEstamparia();

                tela.Tocar("BtnNovo");
                AppTeste.Aguardar();
                // The existing task type and environment are chosen by tapping the pickers'
                // placeholder texts. Each wait is for the chooser page's Lista to exist.
                tela.Tocar("Selecione uma tarefa existente");
                Esperar(() => (AppTeste.Topo() as TarefaCaracterizacaoPage)?.Lista != null);
                // The row index is looked up in the chooser's Lista on the loop, so it matches the
                // displayed order.
                tela.TocarLinha("list", NoLaco(() => ((TarefaCaracterizacaoPage)AppTeste.Topo()).Lista.FindIndex(t => t.Descricao == "Soldar suporte")));
                AppTeste.Aguardar();
                tela.Tocar("Selecione um ambiente existente");
                Esperar(() => (AppTeste.Topo() as AmbienteTarefaPage)?.Lista != null);
                // Ticks the first environment's checkbox and confirms with that page's BtnNovo.
                // The same AutomationId is tapped on each page of this flow.
                tela.TocarNaLinha("list", 0, "CheckBox");
                tela.Tocar("BtnNovo");
                AppTeste.Aguardar();
                tela.Digitar("TXTNumeroPessoas", "2");
                // The connection drops just before the final save, so only the save itself runs
                // offline.
                if (!online)
                    Conexao(false, servidor);
                tela.Tocar("BtnNovo");

                Esperar(() => AppTeste.Topo() is InicioPage);
                Assert.Contains("Soldar suporte", Tarefas());
                // The stored task is looked up by description under unit 10. A positive OID means
                // the server has assigned one, while an offline save leaves it at 0 or below.
                var tarefa = NoLaco(() => UnidadeRepository.RetornarDescricao("Soldar suporte", 10));
                Assert.Equal(online, tarefa.OID > 0);
                Assert.Equal(2, tarefa.NumeroPessoas);

                if (!online)
                {
                    // Reconnecting and tapping the sync item must give the stored task a server
                    // OID within the wait.
                    Conexao(true, servidor);
                    tela.Tocar("STSinc");
                    Esperar(() => UnidadeRepository.RetornarDescricao("Soldar suporte", 10).OID > 0);
                }
            });
        }

        [Fact]
        public void J12_EnvironmentsTickedBeforeASearchHidesThemStillReachTheNewTask()
        {
            var tela = Entrar();
            IrParaEstamparia();
            tela.Tocar("BtnNovo");
            AppTeste.Aguardar();
            tela.Tocar("Selecione um ambiente existente");
            // Before any search the chooser lists exactly two environments.
            Esperar(() => (AppTeste.Topo() as AmbienteTarefaPage)?.Lista?.Count == 2);

            // "Área produtiva" is ticked before the search narrows the list to one entry, and that
            // entry is ticked too. The assertion sorts both descriptions before comparing, so
            // order on the page does not matter.
            tela.TocarNaLinha("list", NoLaco(() => ((AmbienteTarefaPage)AppTeste.Topo()).Lista.FindIndex(a => a.Descricao == "Área produtiva")), "CheckBox");
            tela.Digitar("EntryInvisivel", "externa");
            Esperar(() => ((AmbienteTarefaPage)AppTeste.Topo()).Lista.Count == 1);
            tela.TocarNaLinha("list", 0, "CheckBox");
            tela.Tocar("BtnNovo");

            Esperar(() => AppTeste.Topo() is TarefaPrincipalPage);
            Assert.Equal(new[] { "Área externa", "Área produtiva" }, NoLaco(() => ((TarefaPrincipalPage)AppTeste.Topo()).Ambientes.Select(a => a.Descricao).OrderBy(d => d).ToArray()));
        }

        /// <summary>
        /// ValidarUnidade throws with the translated message. A blank description, environment or
        /// characterisation gives MsgErroObjetoIncompleto. A negative head count gives
        /// MsgErroNumPessoasIncorreto. A description already under unit 10 gives
        /// MsgErroTarefaAssociadaProcesso, and zero people passes.
        /// </summary>
        [Theory]
        [InlineData("", "1", "4", 1, "MsgErroObjetoIncompleto")]
        [InlineData("Tarefa nova", "", "4", 1, "MsgErroObjetoIncompleto")]
        [InlineData("Tarefa nova", "1", "", 1, "MsgErroObjetoIncompleto")]
        [InlineData("Tarefa nova", "1", "4", -1, "MsgErroNumPessoasIncorreto")]
        [InlineData("Operar prensa", "1", "1", 1, "MsgErroTarefaAssociadaProcesso")]
        [InlineData("Tarefa nova", "1", "4", 0, null)]
        public void J12_ValidationRefusesIncompleteNegativeOrRepeatedTasks(string descricao, string ambientes, string caracterizacao, int pessoas, string mensagem)
        {
            EntrarSeNecessario();
            var estamparia = NoLaco(() => UnidadeRepository.GetUnidadeByOID(10));
            var tarefa = new Unidade { Tipo = 1, Descricao = descricao, Superior = 10, Ambientes = ambientes, Caracterizacao = caracterizacao, NumeroPessoas = pessoas };

            // The page is built and validated on the loop. Record.Exception returns null when
            // nothing is thrown, which is what the case with the null message expects.
            var erro = NoLaco(() => Record.Exception(() => new TarefaPrincipalPage(estamparia).ValidarUnidade(tarefa)));

            Assert.Equal(mensagem == null ? null : LangHelperPCL.GetText(mensagem), erro?.Message);
        }

        [Fact]
        public void J12_ANewTaskTypeIsNoDuplicateJustBecauseItAndAStoredOneLackTheSameTranslation()
        {
            EntrarSeNecessario();
            // The seed's task types have only Portuguese and English texts, as this one.
            var tipo = new TarefaCaracterizacao { Descricao_ptBR = "Lixar chapa", Descricao_enUS = "Sand sheet", SYNC_DATE = DateTime.UtcNow, NovoRegistro = true, MobileID = Guid.NewGuid().ToString() };
            try
            {
                // InserirTarefa must accept the type. The finally removes it by its MobileID so
                // later tests see the device's task types unchanged.
                Assert.True(NoLaco(() => TarefaCaracterizacaoRepository.InserirTarefa(tipo)));
            }
            finally
            {
                NoLaco(() => TarefaCaracterizacaoRepository.DeletarComMobile(new List<string> { tipo.MobileID }));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J13_NewTaskOrderReachesTheServerAtOnceOnlineOrWithTheNextSyncOffline(bool online)
        {
            ComServidorProprio(servidor =>
            {
                var tela = Entrar(servidor);
                IrParaEstamparia();
                Assert.Equal(new[] { "Operar prensa", "Trocar ferramenta" }, Tarefas());
                if (!online)
                    Conexao(false, servidor);

                tela.Tocar("btnReordenar");
                // Row 1 is dragged to position 0 while reorder mode is on, and btnConfirmar ends
                // the mode.
                tela.Arrastar("lvTarefas", 1, 0);
                tela.Tocar("btnConfirmar");
                Esperar(() => !Inicio().ModoReordenacao);
                Assert.Equal(new[] { "Trocar ferramenta", "Operar prensa" }, Tarefas());

                if (!online)
                {
                    // Offline, the new sequences of both tasks stay queued on the device until the
                    // sync empties the queue.
                    Assert.Equal(2, NoLaco(() => UnidadeSequenciaRepository.RetornarUnidadeSequenciaEnvio().Count));
                    Conexao(true, servidor);
                    tela.Tocar("STSinc");
                    Esperar(() => UnidadeSequenciaRepository.RetornarUnidadeSequenciaEnvio().Count == 0);
                }

                // Entrar with a server starts on an empty device, so the order shown afterwards is
                // the one the server kept.
                Entrar(servidor);
                IrParaEstamparia();
                Assert.Equal(new[] { "Trocar ferramenta", "Operar prensa" }, Tarefas());
            });
        }

        [Fact]
        public void J13_AnOrderTheServerDidNotTakeStaysPendingForTheNextSync()
        {
            ComServidorProprio(servidor =>
            {
                Entrar(servidor);
                // Orders stored without internet: one of a task the server has, one of a task still only on the device.
                var ordens = new List<UnidadeSequencia>
                {
                    new UnidadeSequencia { OID = "100", Tipo = "1", Sequencia = 1 },
                    new UnidadeSequencia { OID = Guid.NewGuid().ToString(), Tipo = "1", Sequencia = 2 },
                };
                // One order has OID "100" and the other a fresh GUID, both with Tipo "1". NoLaco
                // needs a result, so the insert lambda returns 0.
                NoLaco(() => { UnidadeSequenciaRepository.InserirOuAlterar(ordens); return 0; });

                // The individual sync is called directly on the test thread. Afterwards only the
                // GUID entry is still queued.
                new Callero.Service.SyncService().SincronismoIndividualUnidadeSequencia(ordens);

                Assert.Equal(new[] { ordens[1].OID }, NoLaco(() => UnidadeSequenciaRepository.RetornarUnidadeSequenciaEnvio().Select(s => s.OID).ToArray()));
            });
        }

        [Fact]
        public void J14_TaskAssessmentsFilterBySearchTextAndTheIconOpensTheLegend()
        {
            var tela = Entrar();
            IrParaEstamparia();
            var lista = AbrirTarefa("Operar prensa");

            // A text no assessment contains empties the list. "PRENSA" then checks that matching
            // ignores case against TermosPesquisaveis.
            tela.Digitar("txtPesquisar", "texto que nenhum mapeamento tem");
            AppTeste.Aguardar();
            Assert.Empty(NoLaco(() => lista.Mapeamentos));
            tela.Digitar("txtPesquisar", "PRENSA");
            AppTeste.Aguardar();
            var achados = NoLaco(() => lista.Mapeamentos);
            Assert.NotEmpty(achados);
            Assert.All(achados, l => Assert.Contains("prensa", l.TermosPesquisaveis.ToLower()));

            // The row's hierarchy icon leads to LegendaPage.
            tela.TocarNaLinha("lvMapeamentos", 0, "IconeHierarquia.png");
            AppTeste.Aguardar();
            AppTeste.Ate<LegendaPage>();
            Assert.IsType<LegendaPage>(AppTeste.Topo());
        }

        [Fact]
        public void J14_WithoutCreateRightTheNewButtonStaysHiddenAfterComingBackFromAnAssessment()
        {
            // This user signs in and reaches the home through the menu's home item before drilling
            // down to Estamparia.
            var tela = AppTeste.Logar("prediction", "prediction123");
            Esperar(() => tela.Achar("btnMenu") != null);
            tela.Tocar("btnMenu");
            tela.Tocar("stkBtnInicio");
            Esperar(() => Inicio().ListaUnidades.Count > 0);
            IrParaEstamparia();
            var lista = AbrirTarefa("Operar prensa");
            Assert.False(NoLaco(() => lista.FindByName<View>("BtnNovo").IsVisible));

            tela.TocarLinha("lvMapeamentos", 0);
            Esperar(() => AppTeste.Topo() is DetalheMapeamentoPage);
            tela.Voltar();
            // Back must return to the same ListaMapeamentos instance, and BtnNovo must still be
            // hidden there.
            Esperar(() => AppTeste.Topo() == lista);

            Assert.False(NoLaco(() => lista.FindByName<View>("BtnNovo").IsVisible));
        }

        [Fact]
        public void J19_CloneCopiesTheAssessmentAndItsControlsUnderNewIdsAndTheNextSyncSendsThem()
        {
            ComServidorProprio(servidor =>
            {
                var tela = Entrar(servidor);
                IrParaEstamparia();
                var lista = AbrirTarefa("Operar prensa");
                // The source assessment and its controls are read before cloning, so that the
                // copy's content and its control count can be compared afterwards.
                var original = NoLaco(() => MapeamentoRepository.GetByMapeamentoId(lista.Mapeamentos[0].MapeamentoId));
                var controlesOriginais = NoLaco(() => MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(original.OIDAvaliacao, original.MobileID_Avaliacao));
                Assert.NotEmpty(controlesOriginais);

                // Pages of the Apps earlier tests started still listen for the chosen task until collected;
                // a phone runs one App.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Btn_Clone opens PesquisarTarefaPage with its target tasks in groups. Rows are
                // indexed over the flattened groups.
                tela.TocarNaLinha("lvMapeamentos", 0, "Btn_Clone");
                Esperar(() => (AppTeste.Topo() as PesquisarTarefaPage)?.ListaTarefas.Count > 0);
                // A clone declined first leaves the source as it was for the next one.
                tela.TocarLinha("lvTarefas", NoLaco(() => ((PesquisarTarefaPage)AppTeste.Topo()).ListaTarefas.SelectMany(g => g).ToList().FindIndex(t => t.Descricao == "Pintar peças")));
                Assert.Equal(LangHelperPCL.GetText("MensagemClonagemConfirmaca"), AppTeste.Dialogo().Alerta.Message);
                tela.Cancelar();
                AppTeste.Aguardar();
                tela.TocarLinha("lvTarefas", NoLaco(() => ((PesquisarTarefaPage)AppTeste.Topo()).ListaTarefas.SelectMany(g => g).ToList().FindIndex(t => t.Descricao == "Soldar suporte")));
                Assert.Equal(LangHelperPCL.GetText("MensagemClonagemConfirmaca"), AppTeste.Dialogo().Alerta.Message);
                tela.Ok();
                // The first target is declined at the confirmation, and only the second is
                // confirmed and reported done.
                Assert.Equal(LangHelperPCL.GetText("MensagemClonagemConcluido"), AppTeste.Dialogo().Alerta.Message);
                tela.Ok();

                // The clone is the only assessment under unit "103" with OIDMapeamento 0. It has
                // OIDAvaliacao 0 and new mobile ids, and it keeps the source's event, hazard and
                // risk class.
                var clone = NoLaco(() => MapeamentoRepository.GetAll().Single(m => m.Unidade == "103" && m.OIDMapeamento == 0));
                Assert.Equal(0, clone.OIDAvaliacao);
                Assert.NotEqual(original.MobileID_Avaliacao, clone.MobileID_Avaliacao);
                Assert.False(string.IsNullOrEmpty(clone.MobileID_Mapeamento));
                Assert.Equal(StatusRegistro.NovoOuAtualizado, clone.StatusRegistro);
                Assert.Equal((original.EventoIndesejado, original.CondicaoPerigosa, original.ClasseRisco), (clone.EventoIndesejado, clone.CondicaoPerigosa, clone.ClasseRisco));
                var controles = NoLaco(() => MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(0, clone.MobileID_Avaliacao));
                // The controls are compared as sorted (Controle, Qualidade) pairs. Each copy has
                // OID 0 and its own MobileID.
                Assert.Equal(controlesOriginais.Select(c => (c.Controle, c.Qualidade)).OrderBy(c => c), controles.Select(c => (c.Controle, c.Qualidade)).OrderBy(c => c));
                Assert.All(controles, c => Assert.True(c.OID == 0 && !string.IsNullOrEmpty(c.MobileID)));
                var justificativa = NoLaco(() => JustificativaAlteracaoRepository.Get().Single(j => j.Mapeamento == clone.MobileID_Mapeamento));
                // The change justification points from the clone's mapping to the source's
                // OIDMapeamento through ClonarEvidencias.
                Assert.Equal(original.OIDMapeamento.ToString(), justificativa.ClonarEvidencias);

                tela.Voltar();
                Esperar(() => AppTeste.Topo() is InicioPage);
                tela.Tocar("STSinc");
                // The sync gives the clone a server OIDMapeamento. Its controls are then counted
                // by the returned OIDAvaliacao, with "-" passed as the mobile id, and each must
                // have a server OID.
                Esperar(() => MapeamentoRepository.GetMapeamentoPorMobileID(clone.MobileID_Mapeamento)?.OIDMapeamento > 0);
                var enviado = NoLaco(() => MapeamentoRepository.GetMapeamentoPorMobileID(clone.MobileID_Mapeamento));
                Assert.Equal(controles.Count, NoLaco(() => MedidaControleRepository.GetByAvaliacaoEMobileReturnMedida(enviado.OIDAvaliacao, "-").Count(c => c.OID > 0)));
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J20_DeleteMarksTheAssessmentOrWholeMappingAndItsControlsAndTheNextSyncSendsIt(bool mapeamentoInteiro)
        {
            ComServidorProprio(servidor =>
            {
                var tela = Entrar(servidor);
                IrParaEstamparia();
                var lista = AbrirTarefa("Operar prensa");
                var id = NoLaco(() => lista.Mapeamentos[0].MapeamentoId);
                var oid = NoLaco(() => MapeamentoRepository.GetByMapeamentoId(id).OIDAvaliacao);

                tela.TocarNaLinha("lvMapeamentos", 0, "Btn_Delete");
                Assert.Equal(LangHelperPCL.GetText("lblDeletarMapeamento"), AppTeste.Dialogo().Titulo);
                // Option 0 deletes the whole mapping and option 1 only the assessment, and the
                // expected marks below follow that choice.
                tela.Opcao(mapeamentoInteiro ? 0 : 1);
                AppTeste.Aguardar();

                var marcado = NoLaco(() => MapeamentoRepository.GetMapeamentoByAvaliacao(oid));
                // The delete only marks the records. GCRecord "20" goes on the assessment, on the
                // mapping too when it is deleted whole, and on each of its controls, all with
                // status NovoOuAtualizado, and the row leaves the list.
                Assert.Equal("20", marcado.GCRecord_Avaliacao);
                Assert.Equal(mapeamentoInteiro ? "20" : null, string.IsNullOrEmpty(marcado.GCRecord_Mapeamento) ? null : marcado.GCRecord_Mapeamento);
                Assert.Equal(StatusRegistro.NovoOuAtualizado, marcado.StatusRegistro);
                var controles = NoLaco(() => MedidaControleRepository.GetMedidasExistentes().Where(c => c.Avaliacao == oid.ToString()).ToList());
                Assert.NotEmpty(controles);
                Assert.All(controles, c => Assert.Equal(("20", StatusRegistro.NovoOuAtualizado), (c.GCRecord, c.StatusRegistro)));
                Assert.DoesNotContain(NoLaco(() => lista.Mapeamentos), l => l.MapeamentoId == id);

                tela.Voltar();
                Esperar(() => AppTeste.Topo() is InicioPage);
                tela.Tocar("STSinc");
                // After the sync the device no longer holds the assessment or any of its controls.
                Esperar(() => MapeamentoRepository.GetMapeamentoByAvaliacao(oid) == null);
                Assert.Empty(NoLaco(() => MedidaControleRepository.GetMedidasExistentes().Where(c => c.Avaliacao == oid.ToString()).ToList()));
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J21_ARiskClassCounterListsItsAssessmentsOrOpensTheUnitWhenEmpty(bool comItens)
        {
            var tela = Entrar();
            AbrirUnidade("Planta Modelo");

            var linhas = NoLaco(() => Inicio().ListaUnidades.Count);
            // The counters are drawn after each row's results are read in the background.
            Esperar(() => Enumerable.Range(0, linhas).All(l => Contadores(l).Count > 0));
            // Scans the rows in order, and each row's counters left to right. It takes the first
            // counter with Qtde above 0 for the list case, or equal to 0 for the open-unit case.
            var (linha, indice) = Enumerable.Range(0, linhas)
                .SelectMany(l => Contadores(l).Select((c, k) => (l, k, c)))
                .Where(x => comItens ? x.c.Qtde > 0 : x.c.Qtde == 0)
                .Select(x => (x.l, x.k)).First();
            var contador = Contadores(linha)[indice];
            // The last argument picks the indice-th BTNClasseRisco label within that row.
            tela.TocarNaLinha("LvUnidades", linha, "BTNClasseRisco", indice);

            if (!comItens)
            {
                // An empty counter opens its unit instead, so the home then shows that unit's
                // children.
                Esperar(() => MostraFilhasDe(contador.Unidade));
                return;
            }

            Esperar(() => (AppTeste.Topo() as ConsultaMapeamentoPage) != null && ((ListView)AppTeste.Tela.Achar("ListViewMapeamentos"))?.ItemsSource != null);
            var grupos = NoLaco(() => ((IEnumerable<ConsultaMapeamentoPage.MapeamentoConsultaList>)((ListView)AppTeste.Tela.Achar("ListViewMapeamentos")).ItemsSource).ToList());
            // The query page groups assessments by unit. The total across groups must equal the
            // counter's Qtde, and each assessment belongs to its group's unit.
            Assert.Equal(contador.Qtde, grupos.Sum(g => g.Count));
            Assert.All(grupos, g => Assert.All(g, a => Assert.Equal(g.Unidade.OID, a.Unidade)));

            tela.TocarLinha("ListViewMapeamentos", 0);
            Esperar(() => AppTeste.Topo() is DetalheMapeamentoPage);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void RiskClassSummaryListsEveryAssessmentOfThatClassUnderTheGivenTasks(int classe)
        {
            EntrarSeNecessario();
            // Every task on the device serves as the filter.
            var tarefas = NoLaco(() => UnidadeRepository.GetTarefa().Select(t => t.OID).ToList());

            var sumario = NoLaco(() => GridRepository.RetornarSumarioSELSAVIO(tarefas, classe));

            // The expected set is every assessment of the class whose Unidade parses to one of
            // those task OIDs. An unparsable Unidade is counted as 0.
            var esperadas = NoLaco(() => MapeamentoRepository.GetAll()
                .Where(m => m.ClasseRisco == classe && tarefas.Contains(int.TryParse(m.Unidade, out var u) ? u : 0))
                .Select(m => m.OIDAvaliacao).OrderBy(x => x).ToList());
            Assert.NotEmpty(esperadas);
            Assert.Equal(esperadas, sumario.Select(s => s.OIDAvaliacao).OrderBy(x => x));
            // Each summary row's Tarefa must be the description of its own unit.
            Assert.All(sumario, s => Assert.Equal(NoLaco(() => UnidadeRepository.GetUnidadeByOID(s.Unidade).Descricao), s.Tarefa));
        }

        #region Apoio

        /// <summary>
        /// Runs the function on the platform loop and returns its value.
        /// </summary>
        static T NoLaco<T>(Func<T> funcao) => AppTeste.Plataforma.Laco.Invocar(funcao);

        /// <summary>Signs rlapa in (on an empty device when the server is given) and waits for the home's units.</summary>
        static Tela Entrar(Servidor servidor = null)
        {
            if (servidor != null)
                AppTeste.DispositivoNovo();
            var tela = AppTeste.Logar("rlapa", "rlapa123", servidor);
            // Returns once the home lists units. Otherwise Esperar fails after 20 s.
            Esperar(() => Inicio().ListaUnidades.Count > 0);
            return tela;
        }

        /// <summary>Signs rlapa in unless the app already shows rlapa's home on a device that holds its data (for the rule checks that only read the device).</summary>
        static void EntrarSeNecessario()
        {
            // The check runs only when a platform exists. If there is none, or another user,
            // another top page or no stored tasks is found, it signs in on the shared server.
            if (AppTeste.Plataforma == null || !NoLaco(() => App.UsuarioLogado?.UserName == "rlapa" && PlataformaTopo() is InicioPage && UnidadeRepository.GetTarefa().Count > 0))
                Entrar();
        }

        /// <summary>
        /// Runs the test against a server of its own; the device is emptied afterwards, so that the next
        /// sign-in of this user gets the shared server's data again.
        /// </summary>
        static void ComServidorProprio(Action<Servidor> teste)
        {
            using (var servidor = new Servidor())
            {
                try
                {
                    teste(servidor);
                }
                finally
                {
                    // The reset runs even when the test fails.
                    AppTeste.DispositivoNovo();
                }
            }
        }

        /// <summary>
        /// Casts the host's top page, so callers must be on the home or the cast throws.
        /// </summary>
        static InicioPage Inicio() => (InicioPage)PlataformaTopo();

        static Page PlataformaTopo() => CalleRo.Host.Plataforma.PlataformaHost.PaginaNoTopo();

        /// <summary>
        /// Task descriptions in home order, whose positions match the lvTarefas rows.
        /// </summary>
        static List<string> Tarefas() => NoLaco(() => Inicio().ListaTarefas.Select(t => t.Descricao).ToList());

        /// <summary>Waits (up to 20 s) until the condition, read on the main loop, holds.</summary>
        static void Esperar(Func<bool> condicao)
        {
            var fim = DateTime.UtcNow.AddSeconds(20);
            // Each try runs the condition on the loop. A NullReferenceException while pages are
            // still building counts as false.
            while (!NoLaco(() => { try { return condicao(); } catch (NullReferenceException) { return false; } }))
            {
                // On timeout the assertion message carries the screen's description. Between tries
                // the test thread sleeps 100 ms, and after success one more harness pause follows.
                Assert.True(DateTime.UtcNow < fim, "timed out waiting; screen:\n" + AppTeste.Tela.Descrever());
                Thread.Sleep(100);
            }
            AppTeste.Aguardar();
        }

        /// <summary>Taps the home row of the unit with this description.</summary>
        static void AbrirUnidade(string descricao)
        {
            // The rows are copied first, so the tapped unit's OID is still known after the home
            // replaces its list.
            var unidades = NoLaco(() => Inicio().ListaUnidades.ToList());
            var indice = unidades.FindIndex(u => u.Descricao == descricao);
            Assert.True(indice >= 0, descricao);
            AppTeste.Tela.TocarLinha("LvUnidades", indice);
            // MostraFilhasDe holds for an empty list, so a unit with no children ends the wait at
            // once.
            Esperar(() => MostraFilhasDe(unidades[indice].OID));
        }

        /// <summary>The home shows the children (units or tasks) of that unit.</summary>
        static bool MostraFilhasDe(int oid) =>
            (Inicio().EstaEmTarefas ? Inicio().ListaTarefas : Inicio().ListaUnidades.ToList()).All(u => u.Superior == oid);

        static void IrParaEstamparia()
        {
            // This must start from the home's top level, because each step looks its unit up among
            // the rows currently shown.
            AbrirUnidade("Planta Modelo");
            AbrirUnidade("Produção");
            AbrirUnidade("Estamparia");
        }

        /// <summary>Taps the task row and waits for its loaded assessment list.</summary>
        static ListaMapeamentos AbrirTarefa(string descricao)
        {
            AppTeste.Tela.TocarLinha("lvTarefas", Tarefas().IndexOf(descricao));
            // The wait needs at least one assessment, so a task without assessments would run into
            // the 20 s timeout.
            Esperar(() => (AppTeste.Topo() as ListaMapeamentos)?.Mapeamentos?.Count > 0);
            return (ListaMapeamentos)AppTeste.Topo();
        }

        /// <summary>The risk-class counters of a home row (their labels' results), in the order shown.</summary>
        static List<ResultadoMapeamentoUnidade> Contadores(int linha) => NoLaco(() =>
        {
            var lista = (ListView)AppTeste.Tela.Achar("LvUnidades");
            // Reads the row's realised ViewCell from TemplatedItems and walks its logical
            // children. It collects the Tag of each CalleRoLabel named BTNClasseRisco, so a row
            // not yet drawn gives an empty list.
            var celula = (ViewCell)((ITemplatedItemsView<Cell>)lista).TemplatedItems[linha];
            return Descendentes(celula.View).OfType<CalleRoLabel>()
                .Where(l => l.AutomationId == "BTNClasseRisco")
                .Select(l => (ResultadoMapeamentoUnidade)l.Tag).ToList();
        });

        /// <summary>
        /// Depth-first: each child comes before its own descendants.
        /// </summary>
        static IEnumerable<Element> Descendentes(Element raiz) =>
            ((IElementController)raiz).LogicalChildren.SelectMany(f => new[] { f }.Concat(Descendentes(f)));

        /// <summary>Points the app's connectivity probe at the server or at a closed port and lets the app check again.</summary>
        static void Conexao(bool ligada, Servidor servidor)
        {
            // Sets the probe's target, runs the connection check on the loop, and waits until
            // App.Internet matches the wanted state.
            Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", ligada ? servidor.HostPorta : "127.0.0.1:1");
            AppTeste.Plataforma.Laco.Invocar(() => InternetAuxiliar.CheckarConexao());
            Esperar(() => App.Internet == ligada);
        }

        #endregion
    }
}
