using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.Graficos;
using CalleRo.Domain.Entidades.ObjetosConsulta;
using CalleRo.PCL.Auxiliar;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using xForms = Xamarin.Forms;
using oAxes = OxyPlot.Axes;

namespace CalleRo.PCL.Pages.TabGraficos
{
    //Classes: Gráfico de Barras - Evolução do fator de Risco
    public partial class GraficoColunaPage : xForms.ContentPage
    {
        //Ano que esta sendo exibido em filtro
        public Int32 Ano { get; set; }
        //Temporalidade que é utilizada como filtro
        public Int32 Temporalidade { get; set; }
        
        public GraficoColunaPage()
        {
            InitializeComponent();
            Ano = DateTime.Now.Year;
            Temporalidade = 1;
        }

        /// <summary>
        /// Cria o gráfico e exibe na página
        /// </summary>
        /// <param name="Evolucao">Contem todos os dados necessários para criar o gráfico</param>
        public void CriarGrafico(EvolucaoSELSAVIO Evolucao)
        {
            try
            {
                //Anos que estão sendo utilizados nos sumários
                List<Int32> pAnos = Evolucao.Sumarios.Where(X => X.MesAno.Year < Ano && X.MesAno.Year >= (Ano - 2))
                                                    .GroupBy(Z => Z.MesAno.Year).Select(Y => Y.First()).Select(Y => Y.MesAno.Year)
                                                    .OrderBy(x => x).ToList();

                //Lista com os dados que vão ser exibidos no gráfico que foi gerado com os sumarios, baseados no ano e data
                //e classes
                List<MatrizRisco> pClasses = AuxiliarFatorRisco.RetornarClasses(3, Evolucao.Classes);
                // pLegendasAnos is read by index below: the first 12 + pAnos.Count entries as axis
                // labels, then positions up to pClasses.Count * ValCount as column values.
                List<OxyItem> pLegendasAnos = AuxiliarFatorRisco.RetornarClassesData(AuxiliarFatorRisco.RetornarSumarioClasses(Evolucao.Sumarios, pClasses), Ano, pAnos);

                //Plota o Gráfico de Barras
                PlotModel model = new PlotModel
                {
                    Title = Langs.LangHelperPCL.GetText("lblEvolucao_Risco"),
                    LegendOrientation = LegendOrientation.Vertical,
                    LegendPlacement = LegendPlacement.Inside,
                    LegendPosition = LegendPosition.TopCenter,
                    IsLegendVisible = true,
                    TextColor = OxyColor.FromRgb(0, 0, 0),
                    LegendColumnSpacing = 200,
                };

                //Injeta o Eixo Y
                oAxes.CategoryAxis eAx = GerarAxis();

                //Quantidade de Linhas no gráfico
                int ValCount = 12 + pAnos.Count;

                //Legendas dos eixos y
                for (int a = 0; a < ValCount; a++)
                    eAx.Labels.Add(pLegendasAnos[a].Legenda);

                //Cria as colunas do gráfico baseado nas classes de Risco
                int ptsIndex = 0;
                // Each risk class becomes one stacked series, and ptsIndex keeps counting across
                // classes, so class k reads pLegendasAnos from k * ValCount; with 3 classes and 2
                // prior years that is 0, 14 and 28.
                foreach (MatrizRisco mr in pClasses)
                {
                    //Dá valores para A serie que exibira as colunas
                    ColumnSeries colSerie = GerarColunasSerie();

                    //Criação das colunas que irão para o gráfico
                    for (int b = 0; b < ValCount; b++)
                    {
                        //Cores da Coluna - pega do rgb mapeado nas classes de risco
                        Xamarin.Forms.Color XFColor = xForms.Color.FromHex(mr.CorFundo);
                        // These conversions discard their results; the column colour comes from
                        // OxyColor.Parse below.
                        Convert.ToInt16(XFColor.R);
                        Convert.ToInt16(XFColor.G);
                        Convert.ToInt16(XFColor.B);

                        //Invoca o item da coluna ex.: MesAno 01/2016, Classe Alto
                        colSerie.Items.Add(new ColumnItem
                        {
                            Value = ptsIndex < pLegendasAnos.Count ? AuxiliarFatorRisco.RetornarValorTemporalidade(pLegendasAnos[ptsIndex].Presente, pLegendasAnos[ptsIndex].Futuro, Temporalidade) : AuxiliarFatorRisco.RetornarValorTemporalidade(0, 0, Temporalidade),
                            Color = OxyColor.Parse(mr.CorFundo)
                        });

                        // Positions past the end of pLegendasAnos are filled with the value for
                        // (0, 0) rather than throwing.
                        ptsIndex++;
                    }

                    model.Series.Add(colSerie);
                }

                //Adiciona o Eixo
                model.Axes.Add(eAx);

                // CriarGrafico is called from a worker thread, so the chart controls are only
                // touched on the main thread.
                xForms.Device.BeginInvokeOnMainThread(() =>
                {
                    activityI.IsVisible = false;
                    Columnchart.IsVisible = true;

                    Columnchart.Model = model;
                });
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Gera o eixo do gráfico
        /// </summary>
        /// <returns>Eixo</returns>
        private oAxes.CategoryAxis GerarAxis()
        {
            try
            {
                oAxes.CategoryAxis Axis = new oAxes.CategoryAxis
                {
                    AxislineStyle = LineStyle.DashDot,
                    IsAxisVisible = true,
                    Layer = oAxes.AxisLayer.BelowSeries,
                    SelectionMode = SelectionMode.Single,
                    Selectable = true,
                    TextColor = OxyColor.FromRgb(0, 0, 0)
                };

                return Axis;
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Gera a Serie do gráfico onde as colunas vão se encaixar
        /// </summary>
        private ColumnSeries GerarColunasSerie()
        {
            try
            {


                // Stacking relies on every series having the same number of items in the same
                // category order, which the ValCount loop gives.
                ColumnSeries Col = new ColumnSeries
                {
                    IsStacked = true,
                    StrokeThickness = 1,
                    ColumnWidth = 10000, //Indica o tamanho da coluna
                    FontSize = 10,

                    LabelPlacement = LabelPlacement.Middle,
                    LabelMargin = 200,
                    LabelFormatString = "{0}"
                };


                return Col;
            }
            catch (Exception x)
            {
                throw x;
            }
        }
    }
}
