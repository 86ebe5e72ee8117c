/*
 * Shows one unit as a tappable row. While its data loads, the row shows a spinner. Then it shows
 * one of two layouts: a description above a row of colored count boxes, one per risk-class
 * mapping, ending in a risk-value box; or, when TipoUnidade is 1, a single grid with an image, the
 * description and a risk-factor box. The unit is looked up again on every binding context change,
 * by ClassId or else by Objeto. Box width and spacing come from the main page width and the
 * risk-class count, and the count boxes stay hidden until ResizeClassesRisco gives them that
 * width.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalleRo
{
    public class CalleRoRLAPAStackLayout : StackLayout
    {
        /// <summary>
        /// Raised by the shared tap recognizer with the tapped count label as sender, whose Tag
        /// holds that label's ResultadoMapeamentoUnidade.
        /// </summary>
        public event ItemClicado ItemClick;
        public Unidade unidade { get; set; }
        /// <summary>
        /// Outside iOS this is filled on a worker thread and read later on the main thread when the
        /// count boxes are built.
        /// </summary>
        public List<ResultadoMapeamentoUnidade> MapeamentosDaUnidade { get; set; }
        /// <summary>
        /// Risk-class count plus one, so the risk-value box that sits in the count row gets its own
        /// slot when the width is split.
        /// </summary>
        private int QtdRiscos { get; set; }
        /// <summary>
        /// True from construction until the mappings are loaded or the task grid is built; while
        /// true, OnSizeAllocated does not resize.
        /// </summary>
        private bool CarregandoMatrizesRisco { get; set; }
        /// <summary>
        /// Height of the count row and each count box, fixed at 38 in the constructor.
        /// </summary>
        private int LBHeigth { get; set; }
        /// <summary>
        /// Width of each box in the count row; set only by calcularEspacamentoeWidth.
        /// </summary>
        private int LBWidth { get; set; }
        /// <summary>
        /// Gap between boxes in the count row; set only by calcularEspacamentoeWidth.
        /// </summary>
        private int Espacamento { get; set; }

        /// <summary>
        /// Key passed to RetornarUnidadePorMobileETipo when ClassId is empty or "0".
        /// </summary>
        public static readonly BindableProperty ObjetoProperty =
               BindableProperty.Create("Objeto", typeof(string), typeof(string), null, BindingMode.OneWay);

        public string Objeto
        {
            get { return (string)GetValue(ObjetoProperty); }
            set { SetValue(ObjetoProperty, value); }
        }

        /// <summary>
        /// Passed to both unit lookups; the value 1 selects the single-grid layout instead of the
        /// count row.
        /// </summary>
        public static readonly BindableProperty TipoUnidadeProperty =
               BindableProperty.Create("TipoUnidade", typeof(int), typeof(int), 0, BindingMode.OneWay);

        public int TipoUnidade
        {
            get { return (int)GetValue(TipoUnidadeProperty); }
            set { SetValue(TipoUnidadeProperty, value); }
        }

        /// <summary>
        /// The spinner added here is the only child, and the count-row path builds only while
        /// Children.Count is at most 1, so it is what allows the first binding to build the row; a
        /// repository exception here is swallowed.
        /// </summary>
        public CalleRoRLAPAStackLayout()
        {
            try
            {
                LBHeigth = 38;
                Padding = new Thickness(4, 0);
                CarregandoMatrizesRisco = true;
                var aic = new ActivityIndicator() { IsEnabled = true, IsRunning = true, IsVisible = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HeightRequest = 30, WidthRequest = 30 };
                Children.Add(aic);

                //Qtde de riscos, serve tambem para diminuir o tamanho dos retangulos dos labels da matriz de risco
                QtdRiscos = ClassesRiscoRepository.Get().Count() + 1;
                calcularEspacamentoeWidth(QtdRiscos);

                this.BindingContextChanged += BindingContext_Changed;
            }
            catch (Exception)
            {
            }
        }

        private void BindingContext_Changed(object sender, EventArgs e)
        {
            try
            {
                IsVisible = true;
                // ClassId takes precedence when set and not "0"; a non-numeric ClassId makes
                // Convert.ToInt32 throw, the outer catch swallows it and the spinner stays.
                unidade = !string.IsNullOrEmpty(ClassId) && ClassId != "0" ? UnidadeRepository.RetornarUnidadePorIDeTipo(Convert.ToInt32(ClassId), TipoUnidade) : !string.IsNullOrEmpty(Objeto) ? UnidadeRepository.RetornarUnidadePorMobileETipo(Objeto, TipoUnidade) : null;

                // With no unit found the spinner stays, though IsVisible has already been set
                // true.
                if (unidade == null) return;

                if (TipoUnidade != 1)
                {
                    // One child or none means the count row is not built yet; once built there are
                    // two children, so later binding changes for these types keep the old row,
                    // while type 1 rebuilds every time.
                    if (unidade != null && Children.Count <= 1)
                    {
                        try
                        {
                            // On iOS mappings load synchronously on the calling thread; elsewhere
                            // they load on a worker thread and only the view building is
                            // marshalled to the main thread, where views must be changed.
                            if (Device.RuntimePlatform == "iOS")
                            {
                                if (unidade == null) return;

                                MapeamentosDaUnidade = UnidadeAuxiliar.RetornarUnidadeResultadoMapeamento(unidade);
                                CarregandoMatrizesRisco = false;
                                AdicionarLabelClasseRisco(unidade.Descricao);
                            }
                            else
                            {
                                Task.Run(() =>
                                {
                                    MapeamentosDaUnidade = UnidadeAuxiliar.RetornarUnidadeResultadoMapeamento(unidade);
                                    CarregandoMatrizesRisco = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (unidade == null) return;

                                        // This reads the unidade field when the callback runs, so
                                        // a binding change in the meantime supplies the newer
                                        // unit's description.
                                        AdicionarLabelClasseRisco(unidade.Descricao);
                                    });
                                });
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    AdicionarFatorRiscoTarefa(unidade.FatorRiscoPresente, unidade.Descricao);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces all children with one three-column grid: image and risk box size to content
        /// (Auto), the description takes the remaining width (Star).
        /// </summary>
        private void AdicionarFatorRiscoTarefa(double FatorRisco, string UnidadeDescricao)
        {
            try
            {
                CarregandoMatrizesRisco = false;

                var gNumeroChamaTarefa = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 5,
                    ColumnDefinitions = {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                            }
                };

                var imgNumeroChamadoTarefa = new Image()
                {
                    Source = "BO_Appearance.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };

                var lblNumeroChamadoTarefa = new CalleRoLabel()
                {
                    Text = UnidadeDescricao,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };

                var lblRiscobarrellayout = new CalleRoLabel()
                {
                    Text = LangHelperPCL.GetText("lblRisco"),
                    TextColor = Color.Black,
                    BackgroundColor = Color.White,
                    FontSize = 9,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                // Red only above 1: a factor of 1.5 is red, 1 is black.
                var lblNumeroRisco = new CalleRoLabel()
                {
                    Text = FatorRisco.ToString(),
                    BackgroundColor = Color.White,
                    TextColor = Convert.ToDouble(FatorRisco) > 1 ? Color.Red : Color.Black,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 0,
                };

                // The 1-unit padding over a black background shows as a thin border around the two
                // white labels.
                var slpBarraFatorRisco = new StackLayout()
                {
                    WidthRequest = 46,
                    Padding = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(0, 0, 7, 0),
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children = { lblRiscobarrellayout, lblNumeroRisco },
                    Spacing = 0
                };


                HorizontalOptions = LayoutOptions.FillAndExpand;
                Orientation = StackOrientation.Horizontal;
                // Clearing removes the spinner; ResizeClassesRisco later skips this layout because
                // it has a single child.
                Children.Clear();

                gNumeroChamaTarefa.Children.Add(imgNumeroChamadoTarefa);
                gNumeroChamaTarefa.Children.Add(lblNumeroChamadoTarefa);
                gNumeroChamaTarefa.Children.Add(slpBarraFatorRisco);
                Grid.SetColumn(imgNumeroChamadoTarefa, 0);
                Grid.SetColumn(lblNumeroChamadoTarefa, 1);
                Grid.SetColumn(slpBarraFatorRisco, 2);
                Children.Add(gNumeroChamaTarefa);
            }
            catch (Exception)
            {
                // On failure the spinner is removed as well, leaving the control empty.
                Children.Clear();
            }
        }

        //Metodo que Adiciona as barras com as qtde de cada classe de risco
        private void AdicionarLabelClasseRisco(string UnidadeDescricao)
        {
            try
            {
                // Height and spacing come from the values computed earlier; widths are left to
                // ResizeClassesRisco.
                var slpLabelClasseRisco = new StackLayout() { Orientation = StackOrientation.Horizontal, HeightRequest = LBHeigth, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = Espacamento };

                //seta clique nos objeto
                var tapped = new TapGestureRecognizer();
                // One recognizer is shared by every count label and only forwards the tap to
                // ItemClick.
                tapped.Tapped += (sender, e) =>
                {
                    ItemClick?.Invoke(sender, e);
                };

                string PrimeiroRiscoPresente = "";

                //Percorre os mapeamentos para recuperar as qtdes de risco por classe de risco
                foreach (var mapeamento in MapeamentosDaUnidade)
                {
                    // Created hidden and without a width, so no box appears before
                    // ResizeClassesRisco assigns LBWidth; missing class colors fall back to a
                    // white background and black text.
                    var lblUnidadeClasseRisco = new CalleRoLabel()
                    {
                        IsVisible = false,
                        Margin = new Thickness(0),
                        Text = mapeamento.Qtde.ToString(),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        HeightRequest = LBHeigth,
                        BackgroundColor = Color.FromHex(mapeamento.ClasseRisco.CorFundo != null ? mapeamento.ClasseRisco.CorFundo : "#FFFFFF"),
                        TextColor = Color.FromHex(mapeamento.ClasseRisco.CorTexto != null ? mapeamento.ClasseRisco.CorTexto : "#000000"),
                        Tag = mapeamento,
                        AutomationId = "BTNClasseRisco"
                    };

                    //seta clique nos objeto
                    lblUnidadeClasseRisco.GestureRecognizers.Add(tapped);

                    slpLabelClasseRisco.Children.Add(lblUnidadeClasseRisco);

                    // Keeps the first RiscoPresente whose text is not "0": values 0, 2.5, 1 give
                    // "0", then "2.5", which is kept. If all are 0 the result is "0"; with no
                    // mappings it stays empty, Convert.ToDecimal below throws, and the catch
                    // leaves the spinner showing.
                    if (string.IsNullOrEmpty(PrimeiroRiscoPresente) || PrimeiroRiscoPresente == "0")
                        PrimeiroRiscoPresente = mapeamento.RiscoPresente.ToString();
                }

                var lblRiscobarrellayout = new CalleRoLabel()
                {
                    Text = LangHelperPCL.GetText("lblRisco"),
                    BackgroundColor = Color.White,
                    TextColor = Color.Black,
                    FontSize = 9,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 0,
                };

                //background do label risco e fatorrisco
                var lblNumeroRisco = new CalleRoLabel()
                {
                    Text = Convert.ToDecimal(PrimeiroRiscoPresente).ToString("N1"),
                    BackgroundColor = Color.White,
                    TextColor = Convert.ToDouble(PrimeiroRiscoPresente) > 1 ? Color.Red : Color.Black,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                // The 1-unit padding over black draws a border around the label and value;
                // clipping keeps them inside it.
                var slpBarraFatorRisco = new StackLayout()
                {
                    Padding = 1,
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    IsClippedToBounds = true
                };

                slpBarraFatorRisco.Children.Add(lblRiscobarrellayout);
                // The value label shows PrimeiroRiscoPresente with one decimal ("N1"), so "3"
                // shows as 3.0 and "2.5" as 2.5, in red when above 1.
                slpBarraFatorRisco.Children.Add(lblNumeroRisco);

                // As the last child of the count row, the risk box receives the same LBWidth as
                // the count labels, which is why QtdRiscos adds one.
                slpLabelClasseRisco.Children.Add(slpBarraFatorRisco);

                // The spinner is removed only here, after all new views exist, so an exception
                // above leaves it in place.
                Children.Clear();
                Orientation = StackOrientation.Vertical;

                var lblDescricao = new CalleRoLabel()
                {
                    Text = UnidadeDescricao,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap
                };


                // The order matters: ResizeClassesRisco expects the count row at Children[1].
                Children.Add(lblDescricao);
                Children.Add(slpLabelClasseRisco);
                ResizeClassesRisco();
            }
            catch (Exception)
            {
            }
        }


        //Metodo que verifica o espaçamento e width do campo de qtde de cada classe
        private void calcularEspacamentoeWidth(int qtdRiscos)
        {
            try
            {
                // Defaults are set before anything can throw, so if MainPage is missing or a
                // conversion fails they stay 20 and 60.
                Espacamento = 20;
                LBWidth = 60;
                // Based on the main page width minus 16, not on this layout's own allocated width.
                var ScreenWidth = Convert.ToInt32(Xamarin.Forms.Application.Current.MainPage.Width) - 16;
                var TotalDesejado = ((qtdRiscos * LBWidth) + (Espacamento * (qtdRiscos - 1)));

                // Example: a page width of 360 gives ScreenWidth 344; with 5 slots TotalDesejado
                // is 380, so spacing is Convert.ToInt32(34.4 / 4) = 9 and LBWidth is
                // Convert.ToInt32(309.6) / 5 = 310 / 5 = 62. Fewer than 3 slots that fit keep 60
                // and 20.
                if (qtdRiscos >= 3 || TotalDesejado >= ScreenWidth)
                {
                    // If reached with qtdRiscos of 1 the divisor is 0, the double division gives
                    // infinity, Convert.ToInt32 throws and the catch keeps the defaults.
                    Espacamento = Convert.ToInt32((ScreenWidth * (qtdRiscos < 3 ? 0.25 : 0.1)) / (qtdRiscos - 1));
                    var LarguraDoLabel = Convert.ToInt32(ScreenWidth * (qtdRiscos < 3 ? 0.75 : 0.9));
                    LBWidth = LarguraDoLabel / qtdRiscos;
                }
            }
            catch (Exception)
            {
            }
        }


        //Metodo que regera os elementos de height/width/spacing na hora que a tela é redimensionada (Serve para quando a mobile é virada)
        private void ResizeClassesRisco()
        {
            try
            {
                //somente unidades que não são tarefas e tem labels de riscos dentro do children
                if (Children.Count > 1 && (Children[1] as StackLayout) != null && unidade.Tipo != 1)
                {
                    // Every child of the row, the risk box included, gets the same width.
                    foreach (var elemento in (Children[1] as StackLayout).Children)
                    {
                        var element = (elemento as VisualElement);
                        element.WidthRequest = LBWidth;
                        // This is the step that first makes the count labels visible.
                        element.IsVisible = true;
                    }
                    (Children[1] as StackLayout).Spacing = Espacamento;
                }
                // Set whether or not the row was resized.
                VerticalOptions = LayoutOptions.FillAndExpand;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recomputes box sizes from the current page width, as after the device is rotated.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                if (width != Width || height != Width)
                {
                    //Se enquanto estiver carregando os mapeamentos existir o activity indicator, nao tenta redimensionar os elementos
                    //Se existir algo dentro do children e o activity indicator tiver sido removido, redimensiona os elementos
                    if (!CarregandoMatrizesRisco && Children.Count > 0 && !(Children.First() is ActivityIndicator))
                    {
                        // calcularEspacamentoeWidth must run first, since ResizeClassesRisco only
                        // copies the stored LBWidth and Espacamento onto the views.
                        calcularEspacamentoeWidth(QtdRiscos);
                        ResizeClassesRisco();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Signature of ItemClick; the object argument is the tapped view.
        /// </summary>
        public delegate void ItemClicado(object obj, System.EventArgs e);

    }


}
