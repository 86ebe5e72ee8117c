/*
 * Checks the charts that a unit's consultation opens against figures fetched straight from the
 * server's risk-evolution endpoint. One test goes through the UI from the home unit list to the
 * tabbed chart page. The other builds the column, line and matrix pages directly from an evolution
 * with no monthly summaries. Both tests sign in and wait for units first. Each chart is read only
 * after polling its PlotView until the model is set, because the model is built off the main
 * thread. Every read of page state runs on the platform loop through Invocar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalleRo.Domain.Entidades.ObjetosConsulta;
using CalleRo.PCL;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TabGraficos;
using CalleRo.Tests.Suporte;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class ChartsTests
    {
        [Fact]
        public void J22_ConsultasOfAUnitDrawsTheServersRiskEvolution()
        {
            Entrar();

            // Opens the first unit row's context menu and picks the consultations entry, then
            // takes the first option of the dialog that follows.
            AppTeste.Tela.MenuDaLinha("LvUnidades", 0, LangHelperPCL.GetText("lblConsultas"));
            AppTeste.Dialogo();
            AppTeste.Tela.Opcao(0);
            AppTeste.Aguardar();

            var abas = Assert.IsType<GraficosTabbedPage>(AppTeste.Topo().Parent);
            var colunas = Grafico(abas.Children[0], "Columnchart");
            var linha = Grafico(abas.Children[1], "Linechart");
            // The unit OID is read on the UI loop from the home page under the tabbed page, so the
            // server query matches the unit the charts were drawn for.
            var unidade = AppTeste.Plataforma.Laco.Invocar(() =>
                ((InicioPage)((NavigationPage)abas.Parent).RootPage).ListaUnidades[0].OID);
            var evolucao = FatorRiscoService.Get(App.URLServidor + "ConsultaSELSAVIO/EvolucaoRisco/" + unidade + "/" + DateTime.Now.Year + "/2", App.TokenAutenticacao);
            // Only summaries of the current year are compared, since the response may also carry
            // earlier months.
            var doAno = evolucao.Sumarios.Where(s => s.MesAno.Year == DateTime.Now.Year).ToList();

            // Per risk class, the last 12 columns are the present counts of each month of the year.
            var classes = evolucao.Classes.Where(c => c.Tipo == 3).ToList();
            // There is one column series per class of type 3, in the same order as the filtered
            // classes.
            Assert.Equal(classes.Count, colunas.Series.Count);
            for (int k = 0; k < classes.Count; k++)
                Assert.Equal(Enumerable.Range(1, 12).Select(m => (double)doAno.Where(s => s.MesAno.Month == m && s.Classe == classes[k].OID).Sum(s => s.QtdePresente)),
                    ((ColumnSeries)colunas.Series[k]).Items.Skip(((ColumnSeries)colunas.Series[k]).Items.Count - 12).Select(i => i.Value));
            // This keeps the column check from passing vacuously: if every count were zero, an
            // all-zero chart would also match.
            Assert.Contains(doAno, s => s.QtdePresente > 0);
            // The line ends with the present factor of each month the server has.
            var fatores = doAno.GroupBy(s => s.MesAno.Month).Select(g => g.First().FatorPresente).ToList();
            var pontos = ((LineSeries)linha.Series[0]).Points;
            // Only the tail of the line is compared, so points before this year's months don't
            // matter.
            Assert.Equal(fatores, pontos.Skip(pontos.Count - fatores.Count).Select(p => p.Y));
        }

        [Fact]
        public void AnEmptyYearGivesZeroColumnsNoFactorPointsAndTwelveZeroMatrices()
        {
            Entrar();
            // The classes and the matrix come from the server so the pages get real categories;
            // only the summaries and goals are emptied.
            var servidor = FatorRiscoService.Get(App.URLServidor + "ConsultaSELSAVIO/EvolucaoRisco/1/" + DateTime.Now.Year + "/2", App.TokenAutenticacao);
            var vazia = new EvolucaoSELSAVIO { Unidade = 1, Sumarios = new List<SumarioMensal>(), Classes = servidor.Classes, Metas = new List<Meta>(), MatrizPxS = servidor.MatrizPxS };

            // The pages are constructed on the UI loop, and CriarGrafico is then called from the
            // test thread.
            var (coluna, linha, matriz) = AppTeste.Plataforma.Laco.Invocar(() => (new GraficoColunaPage(), new GraficoLinhaPage(), new MatrizRiscoPage()));
            coluna.CriarGrafico(vazia);
            linha.CriarGrafico(vazia);
            matriz.CriarGrafico(vazia);
            AppTeste.Aguardar();

            var colunas = Grafico(coluna, "Columnchart");
            Assert.Equal(vazia.Classes.Count(c => c.Tipo == 3), colunas.Series.Count);
            // With no summaries, each series still holds twelve items and every one is zero.
            Assert.All(colunas.Series.Cast<ColumnSeries>(), s => Assert.Equal(Enumerable.Repeat(0.0, 12), s.Items.Select(i => i.Value)));
            Assert.Empty(((LineSeries)Grafico(linha, "Linechart").Series[0]).Points);
            // StkGrids holds one StackLayout per month, and the second child of each is the grid
            // whose labels are checked.
            var meses = AppTeste.Plataforma.Laco.Invocar(() => matriz.FindByName<StackLayout>("StkGrids").Children.Cast<StackLayout>().ToList());
            Assert.Equal(12, meses.Count);
            Assert.All(meses, m => Assert.All(((Grid)m.Children[1]).Children.OfType<Label>().Where(l => l.FontSize == 13), l => Assert.Equal("0", l.Text)));
        }

        /// <summary>Signs in the seed RLAPA user and waits for the home to list the synced units.</summary>
        static void Entrar()
        {
            AppTeste.Logar("rlapa", "rlapa123");
            var relogio = Stopwatch.StartNew();
            // Polls until the top page is the home page with at least one unit, or until 15
            // seconds pass. A null list counts as not ready. On timeout the method returns without
            // failing, so the failure shows up in a later step.
            while (!AppTeste.Plataforma.Laco.Invocar(() => AppTeste.Topo() is InicioPage p && p.ListaUnidades?.Count > 0) && relogio.Elapsed < TimeSpan.FromSeconds(15))
                AppTeste.Aguardar();
        }

        /// <summary>The chart the page shows once its model is set (built off the main thread).</summary>
        static OxyPlot.PlotModel Grafico(Page pagina, string nome)
        {
            var relogio = Stopwatch.StartNew();
            OxyPlot.PlotModel modelo;
            // Polls for up to 10 seconds; if the model is still null, IsType fails the test.
            while ((modelo = AppTeste.Plataforma.Laco.Invocar(() => pagina.FindByName<PlotView>(nome).Model)) == null && relogio.Elapsed < TimeSpan.FromSeconds(10))
                AppTeste.Aguardar();
            return Assert.IsType<OxyPlot.PlotModel>(modelo);
        }
    }
}
