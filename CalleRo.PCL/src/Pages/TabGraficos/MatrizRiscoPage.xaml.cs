/*
 * Turns one evolution object into a set of risk-matrix grids. CriarGrafico splits its classes by
 * Tipo into probability, severity and risk lists, keeps its monthly summaries, and drops matrix
 * entries whose Acao is "D". It then stacks the grids into StkGrids on the main thread: one grid
 * per earlier year found in the summaries, then one per month of the current year. MontarGrid
 * builds each grid, and BuscarCores colours its cells. Both read the fields that CriarGrafico
 * fills, so CriarGrafico must run first.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.ObjetosConsulta;
using CalleRo.PCL.Auxiliar;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TabGraficos
{
    public partial class MatrizRiscoPage : ContentPage
    {



        /// <summary>
        /// Filled by CriarGrafico from the classes with Tipo 1, 2 and 3 respectively; their list
        /// order fixes the column and row order of every grid.
        /// </summary>
        private List<MatrizRisco> Probabilidades;
        private List<MatrizRisco> Severidades;
        private List<MatrizRisco> Riscos;
        /// <summary>
        /// Probability-severity pairs mapped to a risk class id, without entries whose Acao is "D";
        /// BuscarCores tries this map before the weight ranges.
        /// </summary>
        private List<MatrizDiferencial> MatrizPxS;
        private List<SumarioMensal> Sumarios;
        /// <summary>
        /// Header cells use this light grey and black text; data cells take their colours from the
        /// risk class.
        /// </summary>
        private Color HeaderBoxColor = Color.FromRgb(230, 230, 230);
        private Color BoxColor = Color.FromRgb(250, 250, 250);
        private Color HeaderFontColor = Color.Black;
        public MatrizRiscoPage()
        {
            InitializeComponent();           
                 
        }

        /// <summary>
        /// Evolucao supplies both the class definitions and the counts, so calling this again
        /// reloads all five lists before the UI work.
        /// </summary>
        public void CriarGrafico(EvolucaoSELSAVIO evolucao)
        {
            try
            {

                Probabilidades = evolucao.Classes.Where(x => x.Tipo == 1).ToList();
                Severidades = evolucao.Classes.Where(x => x.Tipo == 2).ToList();
                Riscos = evolucao.Classes.Where(x => x.Tipo == 3).ToList();
                Sumarios = evolucao.Sumarios;
                MatrizPxS = evolucao.MatrizPxS.Where(x => x.Acao != "D").ToList();

                // Grid creation and the StkGrids changes are queued on the UI thread because they
                // touch visual elements.
                Device.BeginInvokeOnMainThread(() =>
                {



                    
                    // Keeps only the two calendar years before the current one, one entry per
                    // year, in ascending order; in year Y this yields at most Y-2 and Y-1, and a
                    // year with no summaries is skipped.
                    var Anos = Sumarios.Where(X => X.MesAno.Year < DateTime.Now.Year
                                    && X.MesAno.Year >= DateTime.Now.Year - 2).
                        GroupBy(Z => Z.MesAno.Year).Select(Y => Y.First()).OrderBy(Y => Y.MesAno.Year).Select(x => x.MesAno.Year).ToList();

                    // With no summaries in those two years, only the twelve monthly grids are
                    // added.
                    if (Anos != null && Anos.Count > 0)
                    {
                        foreach (var item in Anos)
                        {
                            StackLayout grid = new StackLayout();
                            grid.Children.Add(new Label
                            {
                                Text = item.ToString(),
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black,
                                
                            });                            
                            // An earlier year is shown through its December summaries alone, since
                            // the month is fixed to 12.
                            grid.Children.Add(MontarGrid(item, 12));
                            StkGrids.Children.Add(grid);
                        }
                    }
                    // All twelve months of the current year get a grid, including months not yet
                    // reached; cells without a matching summary show "0".
                    for (int i = 1; i <= 12; i++)
                    {

                        StackLayout grid = new StackLayout();
                        grid.Children.Add(new Label
                        {
                            Text = AuxiliarFatorRisco.RetornarMesDescricao(i),
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.Black
                        });
                        grid.Children.Add(MontarGrid(DateTime.Now.Year, i));
                        StkGrids.Children.Add(grid);
                    }
                   

                    // The spinner is hidden and the grids are shown only after every grid has been
                    // added.
                    activityI.IsVisible = false;
                    StkGrids.IsVisible = true;
                                   
                });

            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }


        /// <summary>
        /// Column 0 holds the severity labels and row 0 holds the probability labels. The cell at
        /// column i+1, row j+1 is the pair (Probabilidades[i], Severidades[j]). For example, 5
        /// probabilities and 4 severities give 6 columns by 5 rows.
        /// </summary>
        private Grid MontarGrid(int ano, int mes)
        {
            try
            {
                // The black background shows through the 1-unit spacing and padding, which draws
                // the grid lines between the cells.
                Grid NewGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Black, ColumnSpacing = 1, RowSpacing = 1, Padding = 1 };
                for (int i = 0; i < Probabilidades.Count + 1; i++)
                {
                    NewGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                for (int i = 0; i < Severidades.Count + 1; i++)
                {
                    NewGrid.RowDefinitions.Add(new RowDefinition());
                }
                // Plain grey box for the empty top-left corner cell.
                NewGrid.Children.Add(new BoxView { BackgroundColor = HeaderBoxColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 0, 0);
                for (int i = 0; i < Probabilidades.Count; i++)
                {
                    Label lb = new Label
                    {
                        Text = Probabilidades[i].Descricao,
                        TextColor = HeaderFontColor,
                        FontSize = 11,
                        BackgroundColor = HeaderBoxColor,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    NewGrid.Children.Add(lb, i + 1, 0);
                }
                for (int i = 0; i < Severidades.Count; i++)
                {
                    Label lb = new Label
                    {
                        Text = Severidades[i].Descricao,
                        TextColor = HeaderFontColor,
                        FontSize = 11,
                        BackgroundColor = HeaderBoxColor,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    NewGrid.Children.Add(lb, 0, i+1);
                }
                // Summaries are filtered once per grid by year and month, then searched per cell.
                var Lista = Sumarios.Where(x => x.MesAno.Year == ano && x.MesAno.Month == mes).ToList();
                for (int i = 0; i <= Probabilidades.Count - 1; i++)
                {
                    for (int j = 0; j <= Severidades.Count - 1; j++)
                    {
                        var ProbAtual = Probabilidades[i];
                        var SevAtual = Severidades[j];
                        // Only the first summary matching both class OIDs is used; any others for
                        // the same pair are ignored.
                        var Entidade = Lista.Where(x => x.Probabilidade == ProbAtual.OID && x.Severidade == SevAtual.OID).FirstOrDefault();
                        string Texto = Entidade != null ? AuxiliarFatorRisco.RetornarValorTemporalidade(Entidade.QtdePresente, Entidade.QtdeFuturo, 1).ToString() : "0";
                        var Cores = BuscarCores(ProbAtual, SevAtual);
                        var Label = new Label
                        {
                            BackgroundColor = Cores.Item1,
                            Text = Texto,
                            TextColor = Cores.Item2,
                            FontSize = 13,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        NewGrid.Children.Add(Label, i + 1, j + 1);
                    }
                }
                return NewGrid;

            }
            catch (Exception Ex)
            {

                throw Ex;
            }

        }

        /// <summary>
        /// Returns background then text colour for one probability-severity pair. If no risk class
        /// is found, it returns white with black text.
        /// </summary>
        private Tuple<Color, Color> BuscarCores(MatrizRisco Prob, MatrizRisco sev)
        {
            try
            {
                MatrizRisco Risco = new MatrizRisco();
                if (MatrizPxS != null)
                {
                    try
                    {
                        // When no map entry matches the pair, reading Risco on the null result
                        // throws, and the catch below falls back to the weight range. A map entry
                        // whose risk id has no class in Riscos leaves Risco null, and then no
                        // fallback runs.
                        var IdRisco = MatrizPxS.Where(X => X.Probabilidade == Prob.OID && X.Severidade == sev.OID).FirstOrDefault().Risco;
                        Risco = Riscos.Where(x => x.OID == IdRisco).FirstOrDefault();
                    }
                    catch (Exception)
                    {
                        // Fallback by weight product, with both bounds inclusive. For example,
                        // Peso 3 and 4 give 12, which matches a class with Inicio 10 and Fim 15. A
                        // product on a shared boundary takes the first class in list order.
                        double MultiplicacaoPesos = Prob.Peso * sev.Peso;
                        Risco = Riscos.Where(x => x.Inicio <= MultiplicacaoPesos && x.Fim >= MultiplicacaoPesos).FirstOrDefault();
                    }
                }    
                else
                {
                    double MultiplicacaoPesos = Prob.Peso * sev.Peso;
                    Risco = Riscos.Where(x => x.Inicio <= MultiplicacaoPesos && x.Fim >= MultiplicacaoPesos).FirstOrDefault();
                }
                if (Risco != null)
                {
                    // CorFundo and CorTexto are parsed as hex colour strings.
                    return new Tuple<Color, Color>(Color.FromHex(Risco.CorFundo), Color.FromHex(Risco.CorTexto));
                }
                else
                {
                    return new Tuple<Color, Color>(Color.White, Color.Black);
                }
                
           
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

    }
}
