/*
 * Walks the LOTO module as the seed LOTO user. It drills down the hierarchy to a process's
 * machines and creates maps with a photo, points and observations, both online and offline. It
 * also edits and reorders points and renews a map. Each test signs in on a wiped device through
 * AbrirLoto, waits for the sign-in sync to end, then navigates by tapping named elements. Passo
 * follows every action with Aguardar, so the next step sees a settled screen. Repository and page
 * state is read on the platform loop through NoLaco. Tests that leave unsent or changed maps wipe
 * the device in finally, so no later sign-in sends them.
 */
using System;
using System.IO;
using System.Linq;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Enums;
using CalleRo.Host.Plataforma;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Pages.LOTOPages;
using CalleRo.Tests.Suporte;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    /// <summary>J26-J29: LOTO machines, maps, lock-out points and renewal, as the seed LOTO user.</summary>
    public class LotoTests
    {
        /// <summary>
        /// Machine OIDs of the two presses under Estamparia.
        /// </summary>
        const int Prensa01 = 801, Prensa02 = 802;

        /// <summary>A 1x1 PNG, the photo the camera stand-in hands over.</summary>
        static readonly string Foto = CriarFoto();

        static string CriarFoto()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), "callero-loto-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(arquivo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            return arquivo;
        }

        static Tela Tela => AppTeste.Tela;

        static void Passo(Action acao)
        {
            acao();
            // Lets the app process the action before the next step or assertion runs.
            AppTeste.Aguardar();
        }

        /// <summary>
        /// Runs funcao on the platform loop and returns its result.
        /// </summary>
        static T NoLaco<T>(Func<T> funcao) => AppTeste.Plataforma.Laco.Invocar(funcao);

        /// <summary>Signs in on an empty device and opens InicioPageLOTO from the menu.</summary>
        static void AbrirLoto(Servidor servidor = null, bool dispositivoNovo = true)
        {
            // Wiping first means the only maps on the device are those the sign-in sync brings
            // from the server.
            if (dispositivoNovo)
                AppTeste.DispositivoNovo();
            AppTeste.Logar("lotobowtie", "loto123", servidor);
            // The menu refuses to navigate while the sign-in's sync runs.
            for (int i = 0; i < 200 && NoLaco(() => CalleRo.PCL.App.Sincronizando); i++)
                AppTeste.Aguardar();
            Passo(() => Tela.Tocar("btnMenu"));
            Passo(() => Tela.Tocar("stkBtnLoto"));
        }

        /// <summary>Signs in on an empty device and drills InicioPageLOTO down to the machines of "Estamparia".</summary>
        static MaquinasPage AbrirEstamparia(Servidor servidor = null, bool dispositivoNovo = true)
        {
            AbrirLoto(servidor, dispositivoNovo);
            // Taps the first row on three nested levels.
            for (int nivel = 0; nivel < 3; nivel++)
                Passo(() => Tela.TocarLinha("lvUnidades", 0));
            return Assert.IsType<MaquinasPage>(AppTeste.Topo());
        }

        /// <summary>From the machines page: opens a new map for Prensa 02 (the row with "Criar mapa LOTO").</summary>
        static tabpgPai CriarMapaPrensa02()
        {
            // Row index 1 of the action's row list.
            Passo(() => Tela.TocarLinha("Criar mapa LOTO", 1));
            // The editor page is a child of tabpgPai; the tests use Children[1] as TabBloqueios.
            return Assert.IsType<tabpgPai>(AppTeste.Topo().Parent);
        }

        /// <summary>On TabBloqueios: a new point with the picker's energy <paramref name="energia"/>, then back.</summary>
        static void NovoBloqueio(int energia)
        {
            // Creates the point, picks its energy, and goes back; because the point has an energy,
            // it is kept.
            Passo(() => Tela.Tocar("BtnNovo"));
            Passo(() => Tela.Escolher("pkEnergia", energia));
            Passo(() => Tela.Voltar());
        }

        static void FotoPeloEditor(string area)
        {
            // The photo file is set before the tap, so the option picked below can take it.
            Environment.SetEnvironmentVariable("CALLERO_PHOTO_FILE", Foto);
            Passo(() => Tela.Tocar(area));
            // Tapping the area opens a dialog; the first option is chosen and imgBotao confirms
            // the editor.
            AppTeste.Dialogo();
            Passo(() => Tela.Opcao(0));
            Passo(() => Tela.Tocar("imgBotao"));
        }

        [Fact]
        public void J26_DrillingToAProcessListsItsMachinesWithTheirMapStatus()
        {
            var pagina = AbrirEstamparia();

            var maquinas = NoLaco(() => pagina.MaquinasLoto);
            // Names are sorted before comparing, so the list order doesn't matter.
            Assert.Equal(new[] { "Prensa 01", "Prensa 02" }, maquinas.Select(m => m.DescricaoMaquina).OrderBy(x => x));
            var prensa01 = maquinas.Single(m => m.OIDMaquina == Prensa01);
            Assert.True(prensa01.ContemLoto);
            // Prensa 01 already has a map in the seed, issued by the LOTO user.
            Assert.Equal("lotobowtie", prensa01.UsuarioEmissaoLOTO);
        }

        [Fact]
        public void J26_TheHierarchyHoldsOnlyTheBranchTakenToTheProcess()
        {
            AbrirLoto();
            // AppTeste.Linha finds a row's index by its text, so taps don't depend on list order.
            Passo(() => Tela.TocarLinha("lvUnidades", AppTeste.Linha("lvUnidades", "Planta Modelo")));
            Passo(() => Tela.TocarLinha("lvUnidades", AppTeste.Linha("lvUnidades", "Manutenção")));
            // Going back after Manutenção must drop that branch from the hierarchy shown later.
            Passo(() => Tela.Voltar());
            Passo(() => Tela.TocarLinha("lvUnidades", AppTeste.Linha("lvUnidades", "Produção")));
            Passo(() => Tela.TocarLinha("lvUnidades", AppTeste.Linha("lvUnidades", "Estamparia")));

            AppTeste.Ate<MaquinasPage>();
            Assert.Equal("Planta Modelo > Produção > Estamparia", NoLaco(() => ((Xamarin.Forms.Label)Tela.Achar("lblHierarquia")).Text));
        }

        [Fact]
        public void J27_ANewMapWithPhotoPointAndObservationIsStoredOnTheServerAndComesBack()
        {
            using (var servidor = new Servidor())
            {
                AbrirEstamparia(servidor);
                CriarMapaPrensa02();
                FotoPeloEditor("GridImg");
                Passo(() => Tela.Tocar("Bloqueios"));
                NovoBloqueio(0);
                Passo(() => Tela.Tocar("Observações"));
                Passo(() => Tela.Tocar("BtnNovo"));
                // Ticks the first option on the list.
                Passo(() => Tela.TocarLinha("lvVariaveis", 0));
                // A search that hides the ticked option must not drop it.
                Passo(() => Tela.Digitar("txtBuscar", "válvula"));
                Passo(() => Tela.Voltar());
                // Online, saving sends the map, so it comes back with a server OID, Processado
                // status and a photo URL under the test server's /files/.
                Passo(() => Tela.Tocar("save.png"));

                AppTeste.Ate<MaquinasPage>();
                Assert.IsType<MaquinasPage>(AppTeste.Topo());
                var loto = NoLaco(() => LOTORepository.RetornarLOTOsMaquina(Prensa02)).Single();
                Assert.True(loto.OID > 0);
                Assert.Equal(StatusLOTO.EmAberto, loto.Status);
                Assert.Equal(StatusRegistro.Processado, loto.StatusRegistro);
                Assert.StartsWith("http://" + servidor.HostPorta + "/files/", loto.URLFotoGeral);
                Assert.Equal("Usar luvas isolantes", loto.Observacoes);
                var bloqueio = NoLaco(() => LOTOBloqueioRepository.RetornarLOTOsBloqueioLOTO(loto.OID, loto.MobileID)).Single();
                Assert.True(bloqueio.OID > 0);
                // Energy 0 yields the identification E1.
                Assert.Equal("E1", bloqueio.Identificacao);
            }
        }

        [Fact]
        public void J27_OfflineTheMapIsKeptOnTheDeviceForTheNextSync()
        {
            try
            {
                AbrirEstamparia();
                // Points the reachability check at port 1 on loopback and reruns CheckarConexao;
                // the assertions below then expect the map to stay on the device with OID 0.
                Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", "127.0.0.1:1");
                Passo(() => AppTeste.Plataforma.Laco.Invocar(InternetAuxiliar.CheckarConexao));
                CriarMapaPrensa02();
                Passo(() => Tela.Tocar("Bloqueios"));
                NovoBloqueio(1);
                Passo(() => Tela.Tocar("save.png"));

                AppTeste.Ate<MaquinasPage>();
                Assert.IsType<MaquinasPage>(AppTeste.Topo());
                // RetornarLOTOsEnvio lists the records waiting to be sent.
                var loto = NoLaco(() => LOTORepository.RetornarLOTOsEnvio()).Single(x => x.Maquina == Prensa02);
                Assert.Equal(StatusLOTO.EmAberto, loto.Status);
                Assert.Equal(0, loto.OID);
                // With no OID yet, the point is linked to its map by the map's MobileID.
                var bloqueio = NoLaco(() => LOTOBloqueioRepository.RetornarLOTOsBloqueioEnvio()).Single(x => x.MobileIDLOTO == loto.MobileID);
                Assert.Equal("P1", bloqueio.Identificacao);
            }
            finally
            {
                // The unsent map must not reach the shared server through another test's sign-in.
                AppTeste.DispositivoNovo();
            }
        }

        [Fact]
        public void J28_APointTakesEnergyLocationAndMethodFromTheOptions()
        {
            AbrirEstamparia();
            var mapa = CriarMapaPrensa02();
            Passo(() => Tela.Tocar("Bloqueios"));
            Passo(() => Tela.Tocar("BtnNovo"));
            Passo(() => Tela.Escolher("pkEnergia", 0));
            // Each button opens a list page; the first option is ticked, then the page goes back.
            foreach (var botao in new[] { "BtnLocalBloqueio", "BtnMetodoBloqueio" })
            {
                Passo(() => Tela.Tocar(botao));
                Passo(() => Tela.TocarLinha("lvVariaveis", 0));
                Passo(() => Tela.Voltar());
            }
            Passo(() => Tela.Voltar());

            var bloqueio = NoLaco(() => ((TabBloqueios)mapa.Children[1]).Bloqueios).Single();
            // Picker index 0 is stored as energy 1.
            Assert.Equal(1, bloqueio.Energia);
            Assert.Equal("E1", bloqueio.Identificacao);
            Assert.Equal("Painel elétrico", bloqueio.Locais);
            Assert.Equal("Cadeado no disjuntor", bloqueio.Metodos);
        }

        /// <summary>Points E1, P1, E2 (energies Elétrica, Pneumática, Elétrica), then one row action.</summary>
        [Theory]
        [InlineData("Mover para cima", 2, "E1 E2 P1")]
        [InlineData("Mover para baixo", 0, "P1 E1 E2")]
        [InlineData("Mover para cima", 0, "E1 P1 E2")]
        [InlineData("Mover para baixo", 2, "E1 P1 E2")]
        [InlineData("Excluir", 0, "P1 E1")]
        public void J28_MovingAndDeletingPointsRenumbersThem(string acao, int linha, string esperado)
        {
            AbrirEstamparia();
            var mapa = CriarMapaPrensa02();
            Passo(() => Tela.Tocar("Bloqueios"));
            // Energies 0, 1, 0 yield E1, P1, E2, because each energy keeps its own counter.
            foreach (var energia in new[] { 0, 1, 0 })
                NovoBloqueio(energia);
            var tab = (TabBloqueios)mapa.Children[1];
            // MobileIDs are taken before the action to identify the deleted point.
            var antes = NoLaco(() => tab.Bloqueios.Select(b => b.MobileID).ToList());

            Passo(() => Tela.TocarLinha(acao, linha));

            var depois = NoLaco(() => tab.Bloqueios.ToList());
            // Identifications follow position. Moving row 2 up gives E1 E2 P1. Moving row 0 up or
            // row 2 down changes nothing. Deleting row 0 renames the old E2 to E1, giving P1 E1.
            Assert.Equal(esperado, string.Join(" ", depois.Select(b => b.Identificacao)));
            // After every action, Sequencia runs 1..n in list order.
            Assert.Equal(Enumerable.Range(1, depois.Count), depois.Select(b => b.Sequencia));
            var excluidos = NoLaco(() => tab.BloqueiosDeletados.ToList());
            if (acao == "Excluir")
                Assert.Equal(antes[linha], Assert.Single(excluidos, b => b.GCRecord == "999").MobileID);
            else
                Assert.Empty(excluidos);
        }

        /// <summary>Leaving BloqueioPage: an empty point is dropped; a point with a photo but no energy asks first.</summary>
        [Theory]
        [InlineData(false, null, false)]
        [InlineData(true, true, false)]
        [InlineData(true, false, true)]
        public void J28_APointWithoutEnergyIsNotKept(bool comFoto, bool? descartar, bool ficaNaPagina)
        {
            AbrirEstamparia();
            var mapa = CriarMapaPrensa02();
            Passo(() => Tela.Tocar("Bloqueios"));
            Passo(() => Tela.Tocar("BtnNovo"));
            // The photo goes on the point editor's first image area.
            if (comFoto)
                FotoPeloEditor("GridImg1");

            Passo(() => Tela.Voltar());
            // Only a point with a photo asks: Ok discards it and leaves, Cancel stays on
            // BloqueioPage.
            if (descartar != null)
            {
                AppTeste.Dialogo();
                Passo(() => { if (descartar.Value) Tela.Ok(); else Tela.Cancelar(); });
            }

            Assert.Equal(ficaNaPagina, AppTeste.Topo() is BloqueioPage);
            // In every case the map gains no point.
            Assert.Empty(NoLaco(() => ((TabBloqueios)mapa.Children[1]).Bloqueios));
        }

        [Fact]
        public void J29_RenewingCopiesTheMapAndItsPointsIntoAPendingRevision()
        {
            try
            {
                using (var servidor = new Servidor())
                {
                    AbrirEstamparia(servidor);
                    // Before renewal, Prensa 01 has exactly one map.
                    var antigo = NoLaco(() => LOTORepository.RetornarLOTOsMaquina(Prensa01)).Single();

                    Passo(() => Tela.TocarLinha("Renovar mapa LOTO", 0));

                    Assert.IsType<tabpgPai>(AppTeste.Topo().Parent);
                    var lotos = NoLaco(() => LOTORepository.RetornarLOTOsMaquina(Prensa01));
                    var renovado = lotos.Single(x => x.MobileID == antigo.MobileID);
                    var novo = lotos.Single(x => x.MobileID != antigo.MobileID);
                    // Renewing marks the old map Renovado and adds a Pendente revision with OID 0;
                    // both wait to be sent.
                    Assert.Equal(StatusLOTO.Renovado, renovado.Status);
                    Assert.Equal(StatusLOTO.Pendente, novo.Status);
                    Assert.All(new[] { renovado, novo }, x => Assert.Equal(StatusRegistro.NovoOuAtualizado, x.StatusRegistro));
                    Assert.Equal(0, novo.OID);
                    Assert.Equal(antigo.Codigo, novo.Codigo);
                    Assert.Equal(antigo.Observacoes, novo.Observacoes);
                    Assert.NotEmpty(novo.UploadFotoGeral);
                    // The editor opens on the new revision.
                    Assert.Equal(novo.MobileID, NoLaco(() => LOTOSAuxiliar.LOTOAtual.MobileID));

                    var original = NoLaco(() => LOTOBloqueioRepository.RetornarLOTOsBloqueioLOTO(antigo.OID, antigo.MobileID)).Single();
                    // The copied point is found by OID 0 and the new map's MobileID; it gets its
                    // own MobileID.
                    var copia = NoLaco(() => LOTOBloqueioRepository.RetornarLOTOsBloqueioLOTO(0, novo.MobileID)).Single();
                    Assert.NotEqual(original.MobileID, copia.MobileID);
                    // One tuple checks OID 0 and the copied texts together.
                    Assert.Equal((0, original.Identificacao, original.Locais, original.Metodos), (copia.OID, copia.Identificacao, copia.Locais, copia.Metodos));
                    Assert.Equal(StatusRegistro.NovoOuAtualizado, copia.StatusRegistro);
                    Assert.NotEmpty(copia.UploadImagem1);

                    Passo(() => Tela.Tocar("save.png"));
                    AppTeste.Ate<MaquinasPage>();
                    var pagina = Assert.IsType<MaquinasPage>(AppTeste.Topo());
                    // After saving, the machine row points at the new revision, and viewing the
                    // map opens that revision.
                    Assert.Equal(novo.MobileID, NoLaco(() => pagina.MaquinasLoto.Single(m => m.OIDMaquina == Prensa01).MobileIDLOTO));
                    Passo(() => Tela.TocarLinha("Visualizar mapa LOTO", 0));
                    Assert.Equal(novo.MobileID, NoLaco(() => LOTOSAuxiliar.LOTOAtual.MobileID));

                    // After a wipe and a new sign-in to the same server, the row still shows the
                    // new revision and the old map comes back Arquivado.
                    pagina = AbrirEstamparia(servidor);
                    Assert.Equal(novo.MobileID, NoLaco(() => pagina.MaquinasLoto.Single(m => m.OIDMaquina == Prensa01).MobileIDLOTO));
                    Assert.Equal(StatusLOTO.Arquivado, NoLaco(() => LOTORepository.RetornarLOTOsMaquina(Prensa01)).Single(x => x.MobileID == antigo.MobileID).Status);
                }
            }
            finally
            {
                // Wipes the device so the renewed maps can't reach the shared server through
                // another test's sign-in.
                AppTeste.DispositivoNovo();
            }
        }
    }
}
