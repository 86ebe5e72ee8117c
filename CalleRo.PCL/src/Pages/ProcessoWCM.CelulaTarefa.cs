/*
 * Builds in code the view for one task row of the page's list. Each row has a header with a unit
 * icon, the bound description, a status icon and a drag handle. Below it sit three columns: risk
 * total and maximum before, the same after, and the improvement percentage with who last changed
 * it. Row values bind to the item's Descricao and TarefaWCM properties. Styles, the converter, the
 * page element and the list view are found by key or name, first through parentValues and then
 * through application resources. CelulaArrasto reuses the same builder, so the dragged row looks
 * identical.
 */
using CalleRo.PCL.Controls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace CalleRo.PCL.Pages {
    public partial class ProcessoWCM : ContentPage {
        private sealed partial class CelulaTarefa {
            /// <summary>
            /// Ancestor objects searched in array order by FindReference and FindResource. It must
            /// be assigned before LoadDataTemplate runs, since both loops enumerate it and
            /// enumerating a null array throws NullReferenceException.
            /// </summary>
            internal object[] parentValues;
            internal ProcessoWCM root;

            /// <summary>
            /// Each call builds a new view tree, so no two rows share controls. Bindings given only
            /// a path resolve against whatever BindingContext the returned StackLayout receives
            /// later, normally the row's item.
            /// </summary>
            internal object LoadDataTemplate () {
                var celula = new StackLayout ();
                celula.Spacing = 0.0;
                celula.BackgroundColor = Color.White;

                var conteudo = new StackLayout ();
                conteudo.Padding = new Thickness (10.0, 20.0);
                conteudo.Spacing = 15.0;

                var cabecalho = new StackLayout ();
                cabecalho.Orientation = StackOrientation.Horizontal;
                cabecalho.Spacing = 10.0;

                var iconeUnidade = new Image ();
                iconeUnidade.Source = "IconeUnidade.png";
                iconeUnidade.WidthRequest = 20.0;
                iconeUnidade.HeightRequest = 20.0;
                iconeUnidade.HorizontalOptions = LayoutOptions.Start;
                cabecalho.Children.Add (iconeUnidade);

                var descricao = new Label ();
                // The lookup is cast with as, so a missing key or a value that is not a Style
                // leaves Style null rather than throwing.
                descricao.Style = FindResource ("LabelNormal") as Style;
                descricao.LineBreakMode = LineBreakMode.TailTruncation;
                descricao.SetBinding (Label.TextProperty, "Descricao");
                descricao.FontSize = 14.0;
                descricao.VerticalOptions = LayoutOptions.Center;
                cabecalho.Children.Add (descricao);

                var iconeStatus = new CalleRoImage ();
                iconeStatus.SetBinding (Image.SourceProperty, "TarefaWCM.IconeStatus");
                iconeStatus.WidthRequest = 13.0;
                iconeStatus.HeightRequest = 13.0;
                // EndAndExpand takes the spare width of the horizontal header, pushing this icon
                // and the drag handle after it to the right end.
                iconeStatus.HorizontalOptions = LayoutOptions.EndAndExpand;
                // Visibility follows the page flag ModoReordenacao passed through the
                // boolconverter resource. Its source is the element named ProcessosWCM_, found by
                // name scope, not the row item.
                iconeStatus.SetBinding (VisualElement.IsVisibleProperty,
                                        new Binding ("ModoReordenacao",
                                                     converter: FindResource ("boolconverter") as IValueConverter,
                                                     source: FindReference ("ProcessosWCM_")));
                cabecalho.Children.Add (iconeStatus);

                var arrastar = new DragIndicatorView ();
                // The same flag is bound here without the converter, so whether the handle shows
                // together with or instead of the status icon depends on what boolconverter
                // returns.
                arrastar.SetBinding (VisualElement.IsVisibleProperty,
                                     new Binding ("ModoReordenacao", source: FindReference ("ProcessosWCM_")));
                // The handle is given the SfListView named LVTarefa; if no name scope in
                // parentValues holds that name, ListView is set to null.
                arrastar.ListView = FindReference ("LVTarefa") as SfListView;
                arrastar.HorizontalOptions = LayoutOptions.EndAndExpand;
                var iconeArrastar = new CalleRoImage ();
                iconeArrastar.Source = "drag.png";
                iconeArrastar.WidthRequest = 20.0;
                iconeArrastar.HeightRequest = 20.0;
                iconeArrastar.HorizontalOptions = LayoutOptions.Center;
                arrastar.Content = iconeArrastar;
                cabecalho.Children.Add (arrastar);

                conteudo.Children.Add (cabecalho);

                var riscos = new StackLayout ();
                riscos.Orientation = StackOrientation.Horizontal;
                riscos.Spacing = 20.0;
                // The whole risk row uses the same converted binding as the status icon, so the
                // two always share visibility.
                riscos.SetBinding (VisualElement.IsVisibleProperty,
                                   new Binding ("ModoReordenacao",
                                                converter: FindResource ("boolconverter") as IValueConverter,
                                                source: FindReference ("ProcessosWCM_")));

                var colunaAntes = new StackLayout ();
                colunaAntes.Children.Add (CriarTitulo ("LBLAntes"));
                // Each column stacks a title over two 80 by 50 value boxes; the total gets a gray
                // background and the maximum a fixed RGBA color.
                colunaAntes.Children.Add (CriarValor ("Riscototal", "TarefaWCM.RiscoTotalAntes", Color.Gray));
                colunaAntes.Children.Add (CriarValor ("Maximototal", "TarefaWCM.MaiorRiscoAntes",
                                                      new Color (0.6470588445663452, 0.16470588743686676, 0.16470588743686676, 1)));
                riscos.Children.Add (colunaAntes);

                var colunaDepois = new StackLayout ();
                colunaDepois.Children.Add (CriarTitulo ("LBLDepois"));
                colunaDepois.Children.Add (CriarValor ("Riscototal", "TarefaWCM.RiscoTotalDepois", Color.Gray));
                colunaDepois.Children.Add (CriarValor ("Maximototal", "TarefaWCM.MaiorRiscoDepois",
                                                       new Color (0.6470588445663452, 0.16470588743686676, 0.16470588743686676, 1)));
                riscos.Children.Add (colunaDepois);

                var colunaMelhorias = new StackLayout ();
                colunaMelhorias.Children.Add (CriarTitulo ("LBLMelhorias"));

                var percentual = new CalleRoLabel ();
                percentual.Style = FindResource ("LabelNormal") as Style;
                percentual.LineBreakMode = LineBreakMode.WordWrap;
                percentual.WidthRequest = 80.0;
                percentual.HeightRequest = 50.0;
                // F0 drops decimals before the percent sign, for example 37.4 becomes "37%".
                percentual.SetBinding (Label.TextProperty, new Binding ("TarefaWCM.PercentualMelhoria", stringFormat: "{0:F0}%"));
                percentual.FontSize = 14.0;
                percentual.TextColor = Color.White;
                percentual.BackgroundColor = new Color (0.0, 0.7490196228027344, 1.0, 1.0);
                percentual.HorizontalTextAlignment = TextAlignment.Center;
                percentual.VerticalTextAlignment = TextAlignment.Center;
                colunaMelhorias.Children.Add (percentual);

                var quadroAlteracao = new StackLayout ();
                quadroAlteracao.Orientation = StackOrientation.Vertical;
                quadroAlteracao.Spacing = 0.0;
                quadroAlteracao.WidthRequest = 80.0;
                quadroAlteracao.HeightRequest = 50.0;

                var alteracao = new StackLayout ();
                alteracao.VerticalOptions = LayoutOptions.CenterAndExpand;

                var ultimaAlteracao = new CalleRoLabel ();
                // This label's text comes from the resource key, not from a binding.
                ultimaAlteracao.SetValue (CalleRoLabel.ResourceLanguageProperty, "LBLUltimaAlteracao");
                ultimaAlteracao.Style = FindResource ("LabelNormal") as Style;
                ultimaAlteracao.FontSize = 10.0;
                ultimaAlteracao.HorizontalTextAlignment = TextAlignment.Center;
                alteracao.Children.Add (ultimaAlteracao);

                var usuarioAlteracao = new CalleRoLabel ();
                usuarioAlteracao.Style = FindResource ("LabelNormal") as Style;
                usuarioAlteracao.SetBinding (Label.TextProperty, "TarefaWCM.UsuarioAlteracao");
                usuarioAlteracao.FontSize = 10.0;
                usuarioAlteracao.HorizontalTextAlignment = TextAlignment.Center;
                alteracao.Children.Add (usuarioAlteracao);

                quadroAlteracao.Children.Add (alteracao);
                colunaMelhorias.Children.Add (quadroAlteracao);
                riscos.Children.Add (colunaMelhorias);

                conteudo.Children.Add (riscos);
                celula.Children.Add (conteudo);

                // The separator is added to the outer cell rather than the padded content, so it
                // runs the full width with no padding.
                var separador = new BoxView ();
                separador.HeightRequest = 1.0;
                separador.HorizontalOptions = LayoutOptions.FillAndExpand;
                separador.VerticalOptions = LayoutOptions.End;
                separador.Color = Color.LightGray;
                celula.Children.Add (separador);

                return celula;
            }

            /// <summary>
            /// Builds a column heading whose text comes from the given resource key.
            /// </summary>
            private CalleRoLabel CriarTitulo (string recurso) {
                var titulo = new CalleRoLabel ();
                titulo.SetValue (CalleRoLabel.ResourceLanguageProperty, recurso);
                titulo.Style = FindResource ("LabelNormal") as Style;
                // A locally set FontSize takes precedence over any font size in the LabelNormal
                // style, and NamedSize.Small is resolved per platform for this label.
                titulo.FontSize = Device.GetNamedSize (NamedSize.Small, titulo);
                titulo.HorizontalOptions = LayoutOptions.Center;
                return titulo;
            }

            /// <summary>
            /// Builds one colored value box that carries both the given resource key and a binding
            /// to the given path on the row item.
            /// </summary>
            private CalleRoLabel CriarValor (string recurso, string caminho, Color fundo) {
                var valor = new CalleRoLabel ();
                valor.Style = FindResource ("LabelNormal") as Style;
                valor.LineBreakMode = LineBreakMode.WordWrap;
                valor.WidthRequest = 80.0;
                valor.HeightRequest = 50.0;
                valor.SetValue (CalleRoLabel.ResourceLanguageProperty, recurso);
                // The leading newline starts the number on a new line of the text, and F0 rounds
                // to whole numbers, so 12.6 becomes "\n13".
                valor.SetBinding (Label.TextProperty, new Binding (caminho, stringFormat: "\n{0:F0}"));
                valor.TextColor = Color.White;
                valor.FontSize = 12.0;
                valor.BackgroundColor = fundo;
                valor.HorizontalTextAlignment = TextAlignment.Center;
                valor.VerticalTextAlignment = TextAlignment.Center;
                return valor;
            }

            /// <summary>
            /// Returns the first object registered under the name in the name scope of an entry, in
            /// array order. Entries that are not BindableObject or have no name scope are skipped,
            /// and null is returned when nothing matches.
            /// </summary>
            private object FindReference (string name) {
                foreach (var parent in parentValues) {
                    var bindable = parent as BindableObject;
                    if (bindable == null)
                        continue;
                    var scope = Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
                    var found = scope != null ? scope.FindByName (name) : null;
                    if (found != null)
                        return found;
                }
                return null;
            }

            /// <summary>
            /// Checks only each VisualElement's own Resources dictionary, in array order, and
            /// returns the first match. It falls back to Application.Current resources, and returns
            /// null if no current application exists or no dictionary has the key.
            /// </summary>
            private object FindResource (string key) {
                object value;
                foreach (var parent in parentValues) {
                    var element = parent as VisualElement;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources != null &&
                    Application.Current.Resources.TryGetValue (key, out value))
                    return value;
                return null;
            }
        }

        /// <summary>
        /// The row being dragged is drawn like its row in the list.
        /// </summary>
        private sealed class CelulaArrasto {
            internal object[] parentValues;
            internal ProcessoWCM root;

            internal object LoadDataTemplate () {
                // The same parentValues and root are passed on, so resource and name lookups for
                // the dragged row resolve against the same ancestors as a normal row, and each
                // call builds a new tree.
                return new CelulaTarefa { parentValues = parentValues, root = root }.LoadDataTemplate ();
            }
        }
    }
}
