/*
 * Drives the prediction workflow as a user would: it signs in the seed prediction user, walks the
 * unit list down into the tab page, and rates a hazard on the hazards tab. Entrar either keeps the
 * current session or signs in through AppTeste.Logar, then polls until the unit list has rows.
 * Every read of UI state runs on the main loop through Plataforma.Laco.Invocar, and
 * AppTeste.Aguardar lets that loop settle between steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using CalleRo.NavigationMasterDetail;
using CalleRo.PCL;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TabsPrediction;
using CalleRo.Tests.Suporte;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class PredictionTests
    {
        /// <summary>
        /// Signs in the seed prediction user (unless asked to keep a session of that user on its home) and waits
        /// for the home to list the synced units. Signing in again asks whether to switch user even for the same
        /// user (LoginPage reads the stored "Sistema" SELSAVIO as needing AssessmentORLAPAWCM); it is answered yes.
        /// </summary>
        static Host.Plataforma.Tela Entrar(bool manter = false)
        {
            // A session is reused only if all three hold: manter is set, the signed-in user is
            // prediction, and PredictionPage is on top. This lets the data cases after the first
            // skip signing in again.
            if (manter && App.UsuarioLogado?.UserName == "prediction" && AppTeste.Topo() is PredictionPage)
                return AppTeste.Tela;
            var tela = AppTeste.Logar("prediction", "prediction123");
            var relogio = Stopwatch.StartNew();
            // The check runs on the main loop, and a null ItemsSource counts as not ready. After
            // 15 s the loop ends even if the list is still empty, and the callers' asserts then
            // fail.
            while (relogio.Elapsed < TimeSpan.FromSeconds(15) && !AppTeste.Plataforma.Laco.Invocar(() =>
                       AppTeste.Topo() is PredictionPage p && p.FindByName<ListView>("lstMenu").ItemsSource?.Cast<object>().Any() == true))
            {
                // Any open dialog is confirmed, including the switch-user question.
                if (AppTeste.Plataforma.DialogoNoTopo != null)
                    tela.Ok();
                AppTeste.Aguardar();
            }
            return tela;
        }

        [Fact]
        public void J32_APredictionOnlyUserStartsOnThePredictionHomeAndReachesTheActivityTabs()
        {
            var tela = Entrar();

            var inicio = Assert.IsType<PredictionPage>(AppTeste.Topo());
            // The home must sit two parents below MainPage, not pushed as a standalone page.
            Assert.IsType<MainPage>(inicio.Parent.Parent);
            // Unit levels down to a task, then an activity and a movement.
            for (int nivel = 0; nivel < 6 && AppTeste.Topo() is PredictionPage; nivel++)
            {
                // Always the first row, so each tap goes one level deeper until a
                // non-PredictionPage appears or six taps are used.
                tela.TocarLinha("lstMenu", 0);
                AppTeste.Aguardar();
            }

            // The tab container is the parent of the page now on top, and its four children must
            // come in exactly this order.
            var abas = Assert.IsType<PredictionRootPage>(AppTeste.Topo().Parent);
            Assert.Equal(new[] { typeof(DetalhePDCPage), typeof(InfluenciasPDCPage), typeof(PerigosPDCPage), typeof(ControlesPDCPage) },
                abas.Children.Select(p => p.GetType()));
        }

        /// <summary>
        /// probabilidade and severidade are row indexes in the lstItens picker. A severity of -1
        /// means no severity is chosen, so that case expects a total of 0 and an empty class.
        /// </summary>
        [Theory]
        [InlineData("Antes", 2, 1, 15, "Inaceitável")]
        [InlineData("Antes", 0, 2, 5, "Aceitável")]
        [InlineData("Depois", 1, 1, 9, "Moderado")]
        [InlineData("Antes", 2, -1, 0, "")]
        public void PerigosPDCPageRatesTheRiskFromTheChosenProbabilityAndSeverity(string lado, int probabilidade, int severidade, double total, string classe)
        {
            var tela = Entrar(manter: true);
            var perigos = AppTeste.Plataforma.Laco.Invocar(() =>
            {
                // Builds the tab page directly for a Tipo 11 unit and pushes it over the home,
                // instead of navigating to it.
                var raiz = new PredictionRootPage(new Unidade { Descricao = "Movimento1", Tipo = 11 });
                AppTeste.Topo().Navigation.PushAsync(raiz);
                // Index 2 is the hazards tab, following the order asserted in J32.
                raiz.CurrentPage = raiz.Children[2];
                return (PerigosPDCPage)raiz.Children[2];
            });
            AppTeste.Aguardar();
            // Only a hazard marked applicable can be rated.
            if (!AppTeste.Plataforma.Laco.Invocar(() => ((List<GridRiscoWCM>)perigos.FindByName<ListView>("LvRiscos").ItemsSource)[0].Aplicavel))
                tela.TocarNaLinha("LvRiscos", 0, "swtAplicavel");
            AppTeste.Aguardar();

            // Tapping the probability label of the chosen side, Antes or Depois, opens the
            // lstItens picker.
            tela.TocarNaLinha("LvRiscos", 0, "lblProb" + lado);
            tela.TocarLinha("lstItens", probabilidade);
            AppTeste.Aguardar();
            // A negative severidade leaves severity unset, to check the result when only
            // probability was picked.
            if (severidade >= 0)
            {
                tela.TocarNaLinha("LvRiscos", 0, "lblSev" + lado);
                tela.TocarLinha("lstItens", severidade);
                AppTeste.Aguardar();
            }

            // Row 0 is read back on the main loop after the picks have been applied.
            var linha = AppTeste.Plataforma.Laco.Invocar(() => ((List<GridRiscoWCM>)perigos.FindByName<ListView>("LvRiscos").ItemsSource)[0]);
            Assert.Equal(total, lado == "Antes" ? linha.TotalAntes : linha.TotalDepois);
            Assert.Equal(classe, lado == "Antes" ? linha.RiscoAntesDescricao : linha.RiscoDepoisDescricao);
            // Pops the tab page so the next data case finds PredictionPage on top and
            // Entrar(manter: true) can reuse the session.
            AppTeste.Plataforma.Laco.Invocar(() => ((Page)perigos.Parent).Navigation.PopAsync());
            AppTeste.Aguardar();
        }
    }
}
