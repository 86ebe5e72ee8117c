using System;
using System.Linq;
using oAxes = OxyPlot.Axes;
using OxyPlot;
using OxyPlot.Series;
using CalleRo.Domain.Entidades.Graficos;
using CalleRo.Domain.Entidades.ObjetosConsulta;
using CalleRo.PCL.Auxiliar;
using System.Collections.Generic;
using xForms = Xamarin.Forms;

namespace CalleRo.PCL.Pages.TabGraficos
{
    //Classes: Gráfico de Linhas - Evolução do fator de Risco
    public partial class GraficoLinhaPage : xForms.ContentPage
    {
        #region "Variáveis Globais"

        //Ano que esta sendo exibido
        Int32 Ano;
        //Temporalidade que é utilizada
        Int32 Temporalidade;
        //Objeto contendo tudo que vem da API em relação a Evolução do fator risco
        EvolucaoSELSAVIO Evolucao;
        //Lista de sumários após ser convertida a partir do que vem do objeto Evolução
        List<ClasseSumario> SumariosData;
        //Lista que identifica somente os Anos anteriores em Sumários
        List<Int32> AnosAnterioresSumarios;
        //Lista contendo somente anos anteriores em Metas
        List<Int32> AnosAnterioresMetas;
        //Lista contendo a combinação de Anos Anteriores em Metas e Sumários
        List<Int32> AnosAnteriores;
        //Maior Valor que será exibido nos gráficos - Defini para os limitadores
        double MaiorValor;
        //Menor Valor que será exibido nos gráficos - Defini para os limitadores
        double MenorValor;
        //Checa se as variáveis de MaiorValor e MenorValor foram alteradas - por padrão.
        bool MaiorMenorAlterados;
        //Linha dos sumários que está sendo populada
        LineSeries LnSerieSumario;
        //Linha das metas que está sendo populada
        LineSeries LnSerieMeta;

        #endregion

        public GraficoLinhaPage()
        {
            InitializeComponent();
            // Defaults differ between tabs: this one starts at 3, the column tab at 1.
            Temporalidade = 3;
            Ano = DateTime.Now.Year;
        }

        /// <summary>
        /// Configura o objeto Axis e Linhas que vão ser exibidas no gráfico
        /// Depois manda fazer o Binding do Gráfico com a página em XAML, passando os parametros pela função ExibirGrafico
        ///  
        /// </summary>
        /// <param name="EvolucaoSELSAVIO">Contem todos os dados necessários para criar o gráfico</param>
        public void CriarGrafico(EvolucaoSELSAVIO EvolucaoSELSAVIO)
        {

            try
            {
                Evolucao = EvolucaoSELSAVIO;         

                //Me carrega a lista de sumário das classes do ano - listando os Sumários e colocando os dados de cada mês
                SumariosData = AuxiliarFatorRisco.RetornarSumarioData(Evolucao.Sumarios, Ano);


                // Prior years that have summaries, sorted ascending and without duplicates.
                AnosAnterioresSumarios = SumariosData.Where(X => X.Data.Year < Ano).GroupBy(Z => Z.Data.Year).Select(Y => Y.First()).Select(Y => Y.Data.Year).OrderBy(x => x).ToList();
                // Meta.Ano is a string, so Convert.ToInt32 throws on a value that is not numeric,
                // and that aborts the whole chart.
                AnosAnterioresMetas = Evolucao.Metas.Select(X => Convert.ToInt32(X.Ano)).Where(Y => Y < Ano).Distinct().ToList();

                AnosAnteriores = new List<int>();
                AnosAnteriores.AddRange(AnosAnterioresSumarios);
                AnosAnteriores.AddRange(AnosAnterioresMetas);
                // The merged, sorted list decides the x index of each prior year; a year with only
                // a target still takes a slot, leaving a gap in the summary line.
                AnosAnteriores = AnosAnteriores.Distinct().OrderBy(X => X).ToList();


                //Criar o objeto Line que será exibido no gráfico
                LineSeries LnSerieSumario = new LineSeries
                {
                    Color = OxyColors.Black,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 3,
                    MarkerStroke = OxyColors.White,
                    MarkerFill = OxyColors.Black,
                    MarkerStrokeThickness = 1.5,
                    LabelFormatString = "{1}"
                };

                LineSeries LnSerieMeta = new LineSeries
                {
                    Color = OxyColors.Red,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 3,
                    MarkerStroke = OxyColors.White,
                    MarkerFill = OxyColors.Red,
                    MarkerStrokeThickness = 1.5,
                    LabelFormatString = "{1}"
                }; ;

                oAxes.CategoryAxis Ax = new oAxes.CategoryAxis
                {
                    AxislineStyle = LineStyle.DashDot,
                    IsAxisVisible = true,
                    Layer = oAxes.AxisLayer.BelowSeries,
                    SelectionMode = SelectionMode.Single,
                    Selectable = true,
                    TextColor = OxyColor.FromRgb(0, 0, 0)
                };

                //Percorrer os sumários para popular o gráfico
                PopularGrafico(Ax, LnSerieSumario,LnSerieMeta);

                //Exibe o gráfico na página
                ExibirGrafico(Ax, LnSerieSumario,LnSerieMeta);
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        private void PopularGrafico(oAxes.CategoryAxis Axis, LineSeries LnSerieSumario,LineSeries LnSerieMeta)
        {
            // The loader methods read these fields, not parameters, so they must be set before any
            // of them runs.
            this.LnSerieSumario = LnSerieSumario;
            this.LnSerieMeta = LnSerieMeta;

            //Exibir Valores de anos anteriores
            if (AnosAnteriores != null && AnosAnteriores.Count > 0)
            {
                // The index a is the x position, which matches the axis label just added for that
                // year.
                for (int a = 0; a < AnosAnteriores.Count; a++)
                {
                    int Ano = AnosAnteriores[a];

                    //Inclui a descrição do ano no Axis
                    Axis.Labels.Add(Ano.ToString());

                    //Agora com o Index de A Carregar o Objeto na Linha >> Busca do Sumário nos anteriores e gera a linha
                    if (AnosAnterioresSumarios.Contains(Ano))
                        CarregarObjeto(a, Ano);

                    // A year can appear in both lists and then gets a point on both lines at the
                    // same x.
                    if (AnosAnterioresMetas.Contains(Ano))
                        CarregarMeta(a, Ano);
                }
            }

            //Meses do Ano vigente
            for (int b = 1; b < 13; b++)
            {
                //Inclui a descrição no Axis
                Axis.Labels.Add(AuxiliarFatorRisco.RetornarMesDescricao(b));
                
                //Agora com o Mês a Carrega o Objeto na Linha
                CarregarObjeto(b);

                //Se chegou no último mês preencher com a meta dele
                if(b ==12)
                    CarregarMetaMes();
            }





        }

        /// <summary>
        /// Busca os dados do Sumário de Risco de um ano anterior
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Ano"></param>
        void CarregarObjeto(Int32 Index, Int32 Ano)
        {
            try
            {
                //Busca o Sumario do Ano passado
            
                double FatorRisco = 0;

                // Only the first summary of the year is taken, and of it only Sumarios[0].
                var SumarioClasse = SumariosData.Where(Y => Y.Data.Year == Ano).FirstOrDefault();

                // With no summary, or an empty one, the value falls back to 0, but a point is
                // added only when a summary exists.
                FatorRisco = SumarioClasse != null && SumarioClasse.Sumarios.Count > 0 ? AuxiliarFatorRisco.RetornarFatorTemporalidade(SumarioClasse.Sumarios[0].FatorPresente, SumarioClasse.Sumarios[0].FatorFuturo, Temporalidade) : 0;

                //Verifica se o SumrioClasse retornou algum valor
                if (SumarioClasse != null)
                {
                    //Insiro os dados na lina do gráfico que será Exibido a União dos Anos anteriores + O Ano atual.
                    LnSerieSumario.Points.Add(new DataPoint(Index, FatorRisco));

                    ChecarMaiorMenorValor(FatorRisco);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Carregar os dados da Meta
        /// </summary>
        /// <param name="index"></param>
        /// <param name="Ano"></param>
        void CarregarMeta(Int32 index, Int32 Ano)
        {
            try
            {
               Domain.Entidades.ObjetosConsulta.Meta meta = Evolucao.Metas.Where(X => X.Ano == Ano.ToString()).FirstOrDefault();

                //Insiro os dados na lina do gráfico que será Exibido a União dos Anos anteriores + O Ano atual.
                LnSerieMeta.Points.Add(new DataPoint(index, meta.Valor));

                    ChecarMaiorMenorValor(meta.Valor);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Busca os dados do Sumário de Risco de Cada mês
        /// </summary>
        /// <param name="Mes"></param>
        void CarregarObjeto(Int32 Mes)
        {
            try
            {
                //Busca o Sumario do mês no Ano vigente
                var SumarioClasse = SumariosData.Where(Y => Y.Data.Year == Ano && Y.Data.Month == Mes).FirstOrDefault();
                if (SumarioClasse != null && SumarioClasse.Sumarios.Count > 0)
                {
                    //Calcula o Fator de risco baseado no objeto sumário a temporalidade
                    double FatorRisco = AuxiliarFatorRisco.RetornarFatorTemporalidade(SumarioClasse.Sumarios[0].FatorPresente, SumarioClasse.Sumarios[0].FatorFuturo, Temporalidade);

                    //Insiro os dados na lina do gráfico que será Exibido a União dos Anos anteriores + O Ano atual.
                    LnSerieSumario.Points.Add(new DataPoint(Mes + AnosAnteriores.Count - 1,FatorRisco));

                    ChecarMaiorMenorValor(FatorRisco);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Carrega os dados da Meta no gráfico
        /// </summary>
        void CarregarMetaMes()
        {
            try
            {
                //Busca a Meta do Ano vigente
                var SumarioClasse = Evolucao.Metas.Where(X => X.Ano == Ano.ToString()).First();


                //Insiro os dados na lina do gráfico que será Exibido a União dos Anos anteriores + O Ano atual.
                LnSerieMeta.Points.Add(new DataPoint(AnosAnteriores.Count + 11, SumarioClasse.Valor));

                ChecarMaiorMenorValor(SumarioClasse.Valor);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Atualiza o MaiorValor e o MenorValor com base no valor informado
        /// </summary>
        /// <param name="Valor">Valor inserido no gráfico</param>
        void ChecarMaiorMenorValor(double Valor)
        {
            try
            {
                // The first value seeds both bounds, so the range is right even when every value
                // is negative or every value is positive.
                if (!MaiorMenorAlterados)
                {
                    MaiorValor = Valor;
                    MenorValor = Valor;
                    MaiorMenorAlterados = true;
                }
                else
                {
                    if (Valor > MaiorValor)
                        MaiorValor = Valor;

                    if (Valor < MenorValor)
                        MenorValor = Valor;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Define os limitadores do gráfico com base nas linhas que foram adicionadas, configura o Model do gráfico, 
        /// * Popula o gráfico com os dados
        /// * Exibi a página de Linha
        /// **
        /// </summary>
        /// <param name="Ax">Axis do Gráfico</param>
        /// <param name="LnSerie">Linhas do Gráfico</param>
        void ExibirGrafico(oAxes.Axis Ax, LineSeries LnSerie, LineSeries LnSerieMeta)
        {
            xForms.Device.BeginInvokeOnMainThread(() =>
            {
                var Model = new PlotModel { Title = Langs.LangHelperPCL.GetText("lblFator_Risco"), LegendSymbolLength = 24 };
                Model.Axes.Add(Ax);
                Model.Series.Add(LnSerie);
                // The target line is added only when some prior year has a target; the
                // current-year target alone is not shown.
                if (AnosAnterioresMetas.Count != 0)
                    Model.Series.Add(LnSerieMeta);


                // Must run after the real series so the range check has seen every value.
                BatizarValoresGrafico(ref Model);

                // Runs on the main thread because CriarGrafico is called from a worker thread.
                Linechart.Model = Model;
                activityI.IsVisible = false;
                Linechart.IsVisible = true;
            });
        }

        /// <summary>
        /// Monta um gráfico com os limitadores de MaiorValor e MenorValor
        /// Ou seja MaiorValor e MenorValor + 5% para definir o tamanho do gráfico
        /// 
        /// Assim é exibido o Valor Máximo e Mínimo do Gráfico dentro dos limitadores projetados
        /// </summary>
        /// <param name="Model">Model base do objeto a ser exibido</param>
        void BatizarValoresGrafico(ref PlotModel Model)
        {
            //Cria uma Linha também para a margem de 5% em ambos dias do valor
            LineSeries LnSerieMargin = new LineSeries
            {
                Color = OxyColors.Transparent,
                MarkerType = MarkerType.None,
                MarkerSize = 0,
                MarkerStroke = OxyColors.Transparent,
                MarkerFill = OxyColors.Transparent,
                MarkerStrokeThickness = 0,
                TextColor = OxyColors.Transparent
            };

            //Calcular os limitadores com base no maior valor e menor
            double Margin = ((MaiorValor - MenorValor) * 0.05);

            // An invisible series at x = 0 stretches the value axis 5% beyond the data range; e.g.
            // values 2 to 12 give a margin of 0.5 and bounds 1.5 and 12.5. When every value is
            // equal, the margin is 0.
            LnSerieMargin.Points.Add(new DataPoint(0, MenorValor - Margin));
            // If no value was recorded, both bounds stay 0 and the axis gets no padding.
            LnSerieMargin.Points.Add(new DataPoint(0, MaiorValor + Margin));

            //Adiciona os pontos limitadores de máximo e minimo no gráfico
            Model.Series.Add(LnSerieMargin);
        }
    }
}
