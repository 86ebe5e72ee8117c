// Stand-in for the phone's screen and touch input: describes the page on top as text and drives
// its real controls (Button.SendClicked, tap gesture recognizers, list row taps, toolbar items,
// typing into entries, picking in pickers, the back button) and answers alerts/action sheets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.Host.Plataforma
{
    /// <summary>
    /// Reads and drives the page on top through one PlataformaHost. Each public method does its
    /// view-tree work inside plataforma.Laco.Invocar. Finding a view (Achar) and acting on it
    /// (Acionar) are split, so every action first resolves a name to an element and then performs
    /// the touch on it.
    /// </summary>
    public sealed class Tela
    {
        /// <summary>
        /// The private "_names" field of NameScope, read by reflection. NomesDe treats its value as
        /// a Dictionary&lt;string, object&gt; from each x:Name to the object registered under it,
        /// which lists every name a XAML scope holds.
        /// </summary>
        static readonly FieldInfo campoNomes = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Source of the work loop (Laco), the open dialogs and the way to answer them. The static
        /// PaginasMostradas and PaginaNoTopo are reached through its type instead.
        /// </summary>
        readonly PlataformaHost plataforma;

        public Tela(PlataformaHost plataforma)
        {
            this.plataforma = plataforma;
        }

        #region Reading the screen

        /// <summary>The page on top, its named views, buttons and list rows, and the open dialogs.</summary>
        public string Descrever() => plataforma.Laco.Invocar(() =>
        {
            // The text is built line by line: a header, the tabs, one line per visible element,
            // the toolbar items, the tab pages and then each open dialog.
            var texto = new StringBuilder();
            // The chain of shown pages runs from the root to the one on top. Only the last is
            // described element by element; the others add their tabs and toolbar items.
            var mostradas = PlataformaHost.PaginasMostradas();
            var pagina = mostradas.LastOrDefault();
            if (pagina == null)
                return "(no page)\n";

            // Shown pages are joined with " > ", so a tabbed root showing a list page gives "==
            // MainPage > ListaPage" plus the title of the top page in quotes when it has one.
            texto.AppendLine($"== {string.Join(" > ", mostradas.Select(p => p.GetType().Name))}"
                + (string.IsNullOrEmpty(pagina.Title) ? "" : $"  \"{pagina.Title}\""));

            // Each tabbed page in the chain lists its children as index=title, with '*' on the
            // current one, e.g. "[tabs] 0=Home*, 1=Settings".
            foreach (var abas in mostradas.OfType<TabbedPage>())
                texto.AppendLine("  [tabs] " + string.Join(", ", abas.Children.Select((p, i) => $"{i}={p.Title}{(p == abas.CurrentPage ? "*" : "")}")));

            // Names are collected from the root page and not from the top page, because the root's
            // XAML can declare the views of inner pages.
            var nomes = NomesDe(mostradas.First());
            foreach (var elemento in ElementosVisiveis(pagina))
            {
                // A null line means the element has nothing worth showing, such as an empty
                // unnamed label or a stopped activity indicator, and it is left out.
                var linha = DescreverElemento(elemento, nomes);
                if (linha != null)
                    texto.AppendLine("  " + linha);
            }

            // Toolbar items come from every shown page, outer pages first, so items of a tabbed or
            // navigation root appear next to the top page's own.
            foreach (var item in ItensDeBarra(mostradas))
                texto.AppendLine($"  [toolbar] {NomeOuTexto(item, nomes)}");

            // Every child of every tabbed page is listed, and "(shown)" marks the one that belongs
            // to the chain of shown pages.
            foreach (var aba in mostradas.OfType<TabbedPage>().SelectMany(t => t.Children))
                texto.AppendLine($"  [tab] \"{aba.Title}\"{(mostradas.Contains(aba) ? " (shown)" : "")}");

            // Open dialogs describe themselves through their own ToString, after all the page
            // content.
            foreach (var dialogo in plataforma.DialogosAbertos)
                texto.AppendLine(dialogo.ToString());
            return texto.ToString();
        });

        /// <summary>
        /// Builds one line for an element, or null to omit it. Controls with a state show it in
        /// their own format; any other element falls back to a string Text property and is kept
        /// only if it is named, tappable or has text.
        /// </summary>
        string DescreverElemento(Element elemento, Dictionary<Element, string> nomes)
        {
            nomes.TryGetValue(elemento, out var nome);
            // Views built in code have no x:Name; their AutomationId names them.
            nome = nome ?? elemento.AutomationId;
            var ve = elemento as VisualElement;
            // " (disabled)" reflects only the element's own IsEnabled, not that of its parents.
            var estado = ve != null && !ve.IsEnabled ? " (disabled)" : "";
            string valor = null;
            string tipo = elemento.GetType().Name;

            switch (elemento)
            {
                // Buttons are always listed, even without a name or text, so that each one can be
                // found and tapped.
                case Button b: return $"[button] {nome ?? "-"} \"{b.Text}\"{estado}";
                // A label's formatted text is preferred over Text. An unnamed label without text
                // is dropped.
                case Label l: valor = l.FormattedText?.ToString() ?? l.Text; if (nome == null && string.IsNullOrEmpty(valor)) return null; break;
                case Entry e:
                    // A password shows one '*' per character, so "abc" becomes "***" and only the
                    // length is visible.
                    valor = e.IsPassword && !string.IsNullOrEmpty(e.Text) ? new string('*', e.Text.Length) : e.Text;
                    // An empty entry shows its placeholder instead of empty quotes.
                    if (string.IsNullOrEmpty(valor) && !string.IsNullOrEmpty(e.Placeholder)) valor = $"(placeholder \"{e.Placeholder}\")";
                    else valor = $"\"{valor}\"";
                    return $"{nome ?? "-"} {tipo} {valor}{estado}";
                case Editor ed: valor = ed.Text; break;
                case SearchBar sb: valor = sb.Text ?? ""; break;
                case Picker p:
                    var itens = ItensDoPicker(p);
                    // The picked item is shown in quotes, or "(none)" when SelectedIndex is -1 or
                    // out of range, followed by every item with its index, e.g. "\"Blue\"  items:
                    // 0=Red, 1=Blue".
                    valor = $"{(p.SelectedIndex >= 0 && p.SelectedIndex < itens.Count ? $"\"{itens[p.SelectedIndex]}\"" : "(none)")}"
                        + $"  items: {string.Join(", ", itens.Select((x, i) => $"{i}={x}"))}";
                    return $"{nome ?? "-"} {tipo} {valor}{estado}";
                case Switch s: valor = s.IsToggled ? "on" : "off"; break;
                case CheckBox c: valor = c.IsChecked ? "checked" : "unchecked"; break;
                case DatePicker d: valor = d.Date.ToString(d.Format ?? "d"); break;
                case TimePicker t: valor = t.Time.ToString(); break;
                case Slider sl: valor = sl.Value.ToString(); break;
                case Stepper st: valor = st.Value.ToString(); break;
                case ProgressBar pb: valor = pb.Progress.ToString(); break;
                // A stopped indicator is dropped entirely; a running one reads "running".
                case ActivityIndicator ai: if (!ai.IsRunning) return null; valor = "running"; break;
                // Images count only when named or tappable, as a decorative image would otherwise
                // add a line to every description.
                case Image im: if (nome == null && !TemToque(im)) return null; valor = im.Source?.ToString(); break;
                case OxyPlot.Xamarin.Forms.PlotView pv: valor = DescreverGrafico(pv.Model); break;
                // A ListView takes one line for itself, then one indented line per row, numbered
                // in the flat order that TocarLinha uses.
                case ListView lv: return $"[list] {nome ?? "-"}{estado}" + string.Concat(LinhasDaLista(lv).Select((x, i) => $"\n      {i}: {x}"));
            }

            // Any other control with an ItemTemplate is described as a list the same way. Its rows
            // come from its items rendered through that template.
            if (valor == null && ListaDeItens(elemento) != null)
                return $"[list] {nome ?? "-"}{estado}" + string.Concat(LinhasDaListaDeItens(elemento).Select((x, i) => $"\n      {i}: {x}"));

            if (valor == null)
            {
                // The fallback looks for a public string Text property, which covers views such as
                // spans of other controls without a case of their own.
                var textoProp = elemento.GetType().GetProperty("Text", typeof(string));
                valor = textoProp?.GetValue(elemento) as string;
            }

            bool tocavel = TemToque(elemento);
            // With no name, no touch handling and no text, the element is left out, e.g. an
            // unnamed layout.
            if (nome == null && !tocavel && valor == null)
                return null;
            // Tappable elements get a "[tap] " prefix and unnamed ones show "-", e.g. "[tap] -
            // Frame \"Open\"" or "total Label \"42\"".
            return $"{(tocavel ? "[tap] " : "")}{nome ?? "-"} {tipo}{(valor != null ? $" \"{valor}\"" : "")}{estado}";
        }

        /// <summary>A chart as text: its title, then each series with its values.</summary>
        static string DescreverGrafico(OxyPlot.PlotModel modelo)
        {
            // A plot without a model is described with no value.
            if (modelo == null)
                return null;
            // Each series appends " | TypeName: values", so a column series of 3 and 5 under the
            // title "Sales" gives "Sales | ColumnSeries: 3 5". A series that is neither a column
            // nor a data-point series lists no values.
            return modelo.Title + string.Concat(modelo.Series.Select(serie =>
            {
                var valores = serie is OxyPlot.Series.ColumnSeries col ? col.Items.Select(x => x.Value)
                    : serie is OxyPlot.Series.DataPointSeries pts ? pts.Points.Select(x => x.Y)
                    : Enumerable.Empty<double>();
                return $" | {serie.GetType().Name}: {string.Join(" ", valores)}";
            }));
        }

        /// <summary>
        /// Gives the texts the picker shows, in its index order, so that indices in the description
        /// match SelectedIndex and Escolher.
        /// </summary>
        static List<string> ItensDoPicker(Picker p)
        {
            // Without ItemsSource the picker's own Items strings are the entries.
            if (p.ItemsSource == null)
                return p.Items.ToList();
            // With ItemsSource, each item goes through ItemDisplayBinding when there is one, or
            // else its ToString; a null item gives a null entry.
            return p.ItemsSource.Cast<object>()
                .Select(x => p.ItemDisplayBinding != null ? TextoPorBinding(x, p.ItemDisplayBinding) : x?.ToString())
                .ToList();
        }

        /// <summary>
        /// Evaluates a binding for one item by binding it to the Text of a throwaway Label whose
        /// BindingContext is that item.
        /// </summary>
        static string TextoPorBinding(object item, BindingBase binding)
        {
            // The label is never added to a page; it only exists to run the binding.
            var rotulo = new Label { BindingContext = item };
            // A binding instance serves one target only (the picker's own), so a copy is used.
            rotulo.SetBinding(Label.TextProperty, binding is Binding b ? new Binding(b.Path, b.Mode, b.Converter, b.ConverterParameter, b.StringFormat) : binding);
            // The binding is applied during SetBinding, so Text already holds the converted and
            // formatted value here.
            return rotulo.Text;
        }

        /// <summary>The elements of the page that are visible, in tree order.</summary>
        static IEnumerable<Element> ElementosVisiveis(Element raiz)
        {
            // Walks LogicalChildren depth first and yields each parent before its children, which
            // is the order Descrever prints and Achar searches.
            foreach (Element filho in ((IElementController)raiz).LogicalChildren)
            {
                // A hidden view is skipped together with everything under it.
                if (filho is VisualElement ve && !ve.IsVisible)
                    continue;
                yield return filho;
                // A list is yielded but not entered, since its rows are described and tapped by
                // index instead.
                if (filho is ListView || ListaDeItens(filho) != null)
                    continue;
                foreach (var neto in ElementosVisiveis(filho))
                    yield return neto;
            }
        }

        /// <summary>Every x:Name in the page (the shown root page, whose XAML may hold the inner pages) and in the views with their own XAML inside it.</summary>
        static Dictionary<Element, string> NomesDe(Element raiz)
        {
            // The first name recorded for an element wins. The root is visited before its
            // descendants, so an outer scope's name beats one given by a nested XAML view.
            var nomes = new Dictionary<Element, string>();
            foreach (var elemento in new[] { raiz }.Concat(TodosElementos(raiz)))
            {
                // Each element that carries its own XAML name scope adds every Element registered
                // in it.
                if (NameScope.GetNameScope(elemento) is NameScope escopo
                    && campoNomes.GetValue(escopo) is Dictionary<string, object> registrados)
                    foreach (var par in registrados)
                        if (par.Value is Element e && !nomes.ContainsKey(e))
                            nomes[e] = par.Key;
                // A page built in code (no XAML name scope) names its views by its fields.
                if (elemento is Page && NameScope.GetNameScope(elemento) == null)
                    foreach (var campo in elemento.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (campo.GetValue(elemento) is Element e && e != elemento && !campo.Name.StartsWith("<") && !nomes.ContainsKey(e))
                            nomes[e] = campo.Name;
                // A view without a name goes by its AutomationId.
                if (!string.IsNullOrEmpty(elemento.AutomationId) && !nomes.ContainsKey(elemento))
                    nomes[elemento] = elemento.AutomationId;
            }
            return nomes;
        }

        /// <summary>
        /// Yields every logical descendant of raiz (not raiz itself), depth first, hidden or not.
        /// </summary>
        static IEnumerable<Element> TodosElementos(Element raiz)
        {
            foreach (Element filho in ((IElementController)raiz).LogicalChildren)
            {
                yield return filho;
                foreach (var neto in TodosElementos(filho))
                    yield return neto;
            }
        }

        /// <summary>
        /// Outer pages' items come before the top page's.
        /// </summary>
        static IEnumerable<ToolbarItem> ItensDeBarra(List<Page> mostradas) =>
            mostradas.SelectMany(p => p.ToolbarItems);

        /// <summary>
        /// Gives the x:Name, if any, before the quoted text, e.g. "salvar \"Save\"" or just
        /// "\"Save\"".
        /// </summary>
        static string NomeOuTexto(Element elemento, Dictionary<Element, string> nomes)
        {
            nomes.TryGetValue(elemento, out var nome);
            var texto = TextoDe(elemento);
            return nome != null ? $"{nome} \"{texto}\"" : $"\"{texto}\"";
        }

        /// <summary>
        /// A view counts as tappable when it is a CheckBox, has a tap gesture recognizer, or has a
        /// public parameterless SendClicked, which takes in Button and any other control offering
        /// that method. Switch is not included here but is toggled by Acionar.
        /// </summary>
        static bool TemToque(Element elemento) =>
            elemento is CheckBox
            || elemento is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            || elemento.GetType().GetMethod("SendClicked", Type.EmptyTypes) != null;

        #endregion

        #region Lists

        /// <summary>
        /// Flattens a ListView's cells into one list. With grouping on, the cells of each group
        /// follow those of the group before it, so groups of 2 and 3 rows give rows 0 to 4.
        /// </summary>
        static List<Cell> CelulasDaLista(ListView lista)
        {
            var itens = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            var celulas = new List<Cell>();
            if (lista.IsGroupingEnabled)
            {
                for (int g = 0; g < itens.Count; g++)
                    foreach (Cell celula in itens.GetGroup(g))
                        celulas.Add(celula);
            }
            else
            {
                for (int i = 0; i < itens.Count; i++)
                    celulas.Add(itens[i]);
            }
            return celulas;
        }

        static List<string> LinhasDaLista(ListView lista) => CelulasDaLista(lista).Select(TextoDaCelula).ToList();

        /// <summary>
        /// Turns a cell into one line of text for the description.
        /// </summary>
        static string TextoDaCelula(Cell celula)
        {
            switch (celula)
            {
                // Text and Detail joined by " | ", skipping empty parts, e.g. "Ana | Manager".
                case TextCell t: return string.Join(" | ", new[] { t.Text, t.Detail }.Where(x => !string.IsNullOrEmpty(x)));
                // A view cell shows its visible texts and, when it has context actions, their
                // texts after " | menu: ".
                case ViewCell v: return TextoDaView(v.View) + (v.HasContextActions && v.ContextActions.Any() ? " | menu: " + string.Join(", ", v.ContextActions.Select(m => m.Text)) : "");
                // Any other kind of cell shows only its type name.
                default: return celula.GetType().Name;
            }
        }

        /// <summary>
        /// Collects the visible texts of a view and all its descendants: label texts (formatted
        /// first), button texts and the Text of input views, joined by " | ", e.g. "Ana | 30 |
        /// Delete". Empty texts are dropped.
        /// </summary>
        static string TextoDaView(Element view)
        {
            if (view == null)
                return "";
            // Each element's own IsVisible is tested here, one element at a time.
            var textos = new[] { view }.Concat(TodosElementos(view))
                .Where(e => !(e is VisualElement ve) || ve.IsVisible)
                .Select(e => e is Label l ? l.FormattedText?.ToString() ?? l.Text
                           : e is Button b ? b.Text
                           : e is InputView ? e.GetType().GetProperty("Text")?.GetValue(e) as string
                           : null)
                .Where(x => !string.IsNullOrEmpty(x));
            return string.Join(" | ", textos);
        }

        /// <summary>A list view other than ListView (e.g. the list stand-in): its ItemsSource, if it has an ItemTemplate.</summary>
        static IEnumerable ListaDeItens(Element elemento)
        {
            // ListView is described through its cells, and Picker lists its items in its own
            // format, so neither is handled as an item list.
            if (elemento is ListView || elemento is Picker)
                return null;
            var tipo = elemento.GetType();
            // An ItemTemplate property is what marks a control as an item list; a control without
            // one gives null and is treated as an ordinary view.
            if (tipo.GetProperty("ItemTemplate") == null)
                return null;
            // A templated list whose ItemsSource is null gives an empty sequence rather than null,
            // so it still counts as a list with no rows.
            return tipo.GetProperty("ItemsSource")?.GetValue(elemento) as IEnumerable ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Renders each item of a templated list to text. It is called only when ListaDeItens is
        /// not null, so the ItemTemplate property exists here.
        /// </summary>
        static List<string> LinhasDaListaDeItens(Element elemento)
        {
            var modelo = elemento.GetType().GetProperty("ItemTemplate").GetValue(elemento) as DataTemplate;
            return ListaDeItens(elemento).Cast<object>().Select(item =>
            {
                // A DataTemplateSelector picks the template for each item, as the control would.
                var molde = modelo is DataTemplateSelector seletor ? seletor.SelectTemplate(item, elemento) : modelo;
                var conteudo = molde?.CreateContent();
                // A template may build either a ViewCell or a bare View. Anything else, or no
                // template at all, falls back to the item's ToString.
                var view = conteudo is ViewCell vc ? vc.View : conteudo as View;
                if (view == null)
                    return item?.ToString();
                // Setting the BindingContext fills the template's bindings before its texts are
                // read.
                view.BindingContext = item;
                return TextoDaView(view);
            }).ToList();
        }

        #endregion

        #region Finding views

        /// <summary>
        /// A view by x:Name, or else a toolbar item, button or label by its text, or else by AutomationId or type name, an image by its file;
        /// "NAME#N" is the N-th (0-based) of the views so named or showing that text; "-" or "list" is the page's first (only) list without a name.
        /// </summary>
        public Element Achar(string nome) => plataforma.Laco.Invocar(() =>
        {
            // The name is resolved against the top page, its toolbar items and tab pages, in the
            // same order as Descrever prints them, so earlier elements win ties.
            var mostradas = PlataformaHost.PaginasMostradas();
            var pagina = mostradas.LastOrDefault();
            if (pagina == null)
                return null;

            // Names again come from the root page, as in Descrever.
            var nomes = NomesDe(mostradas.First());
            var visiveis = ElementosVisiveis(pagina).ToList();
            var barra = ItensDeBarra(mostradas).Cast<Element>().ToList();
            var abas = mostradas.OfType<TabbedPage>().SelectMany(t => t.Children).Cast<Element>();
            var candidatos = visiveis.Concat(barra).Concat(abas).ToList();

            // Only a '#' after the first character counts, so "#1" alone is an ordinary name. A
            // suffix that is not a number falls through to the plain search below.
            var marca = nome.LastIndexOf('#');
            if (marca > 0 && int.TryParse(nome.Substring(marca + 1), out var ordem))
            {
                var base_ = nome.Substring(0, marca);
                // Here a name means the x:Name or else the AutomationId, and the text is compared
                // exactly; "Delete#1" gives the second match, and an index past the end gives
                // null.
                return candidatos.Where(e => (nomes.TryGetValue(e, out var n) ? n : e.AutomationId) == base_ || TextoDe(e) == base_)
                    .Skip(ordem).FirstOrDefault();
            }

            // Tried in turn: exact x:Name, x:Name ignoring case, text of a button, menu item or
            // tappable view, any text, tab title, "-" for the first unnamed list, AutomationId,
            // type name, image file, and "list" for the only list. Case matters only in the first
            // test.
            return candidatos.FirstOrDefault(e => nomes.TryGetValue(e, out var n) && n == nome)
                ?? candidatos.FirstOrDefault(e => nomes.TryGetValue(e, out var n) && string.Equals(n, nome, StringComparison.OrdinalIgnoreCase))
                ?? candidatos.FirstOrDefault(e => string.Equals(TextoDe(e), nome, StringComparison.OrdinalIgnoreCase)
                                                  && (e is Button || e is MenuItem || TemToque(e)))
                ?? candidatos.FirstOrDefault(e => string.Equals(TextoDe(e), nome, StringComparison.OrdinalIgnoreCase))
                ?? mostradas.OfType<TabbedPage>().SelectMany(t => t.Children).FirstOrDefault(a => string.Equals(a.Title, nome, StringComparison.OrdinalIgnoreCase))
                ?? (nome == "-" ? candidatos.FirstOrDefault(e => !nomes.ContainsKey(e) && (e is ListView || ListaDeItens(e) != null)) : null)
                ?? candidatos.FirstOrDefault(e => e.AutomationId == nome)
                ?? candidatos.FirstOrDefault(e => e.GetType().Name == nome)
                ?? candidatos.FirstOrDefault(e => (e as Image)?.Source is FileImageSource arquivo && arquivo.File == nome)
                // "list": the page's only list, when it has no name.
                ?? (nome == "list" && visiveis.Count(e => e is ListView || ListaDeItens(e) != null) == 1
                    ? visiveis.First(e => e is ListView || ListaDeItens(e) != null) : null);
        });

        /// <summary>
        /// Gives the text a user sees on an element. A menu item without text falls back to its
        /// icon's file name, and a page to its title.
        /// </summary>
        static string TextoDe(Element e) =>
            e is Label l ? l.Text : e is Button b ? b.Text : e is MenuItem m ? (string.IsNullOrEmpty(m.Text) ? (m.IconImageSource as FileImageSource)?.File : m.Text)
            : e is Page p ? p.Title : e.GetType().GetProperty("Text", typeof(string))?.GetValue(e) as string;

        /// <summary>
        /// Throws with the name that was looked for, so failed steps report what was missing.
        /// </summary>
        Element AcharOuFalhar(string nome) =>
            Achar(nome) ?? throw new InvalidOperationException($"no view \"{nome}\" on the page on top");

        #endregion

        #region Acting

        /// <summary>Taps a button, toolbar item, tab, switch (toggles it) or a view with a tap gesture (its own, its container's or, for a container, the one inside it).</summary>
        public void Tocar(string nome) => Acionar(AcharOuFalhar(nome), nome);

        /// <summary>
        /// Performs a tap on an element, first moving it to the element that really takes touches,
        /// and throws when it is disabled or has nothing that reacts.
        /// </summary>
        void Acionar(Element elemento, string nome)
        {
            // The whole tap runs in one Invocar, so the redirects, the enabled checks and the
            // event all see one state of the tree.
            plataforma.Laco.Invocar(() =>
            {
                // A tab of a tabbed page is tapped by its name or title.
                if (elemento is Page aba && aba.Parent is TabbedPage abas)
                {
                    // Setting CurrentPage is how the tab opens; nothing else runs for a tab.
                    abas.CurrentPage = aba;
                    return;
                }
                // A named container (e.g. a Frame around a button) taps its only tappable view.
                if (!TemToque(elemento) && TodosElementos(elemento).Count(TemToque) == 1)
                    elemento = TodosElementos(elemento).First(TemToque);
                // A view under a see-through button laid over it in the same grid (e.g. a picker) taps that button.
                else if (!TemToque(elemento) && elemento.Parent is Grid grade && grade.Children.Count(TemToque) == 1)
                    elemento = grade.Children.First(TemToque);

                // Toolbar items and context actions fire through Activate, which is why they are
                // checked before the view tests.
                if (elemento is MenuItem item)
                {
                    if (!item.IsEnabled)
                        throw new InvalidOperationException($"\"{nome}\" is disabled");
                    ((IMenuItemController)item).Activate();
                    return;
                }

                // A view inside a disabled layout or list cell gets no touch either.
                for (var acima = elemento; acima != null && !(acima is Page); acima = acima.Parent)
                    if (acima is VisualElement va && !va.IsEnabled || acima is Cell celula && !celula.IsEnabled)
                        throw new InvalidOperationException($"\"{nome}\" is disabled");

                // A container with nothing to tap on it passes the tap to the tappable view inside it (e.g. a button in a frame).
                var inicio = TemToque(elemento) ? elemento : TodosElementos(elemento).FirstOrDefault(TemToque) ?? elemento;
                // Climbs from the start toward the page, and the first ancestor that reacts
                // handles the tap, so a label inside a frame with a tap gesture fires the frame's
                // gesture.
                for (var atual = inicio; atual != null && !(atual is Page); atual = atual.Parent)
                {
                    if (atual is VisualElement ve && !ve.IsEnabled)
                        throw new InvalidOperationException($"\"{nome}\" is disabled");

                    if (atual is InputView campo)
                    {
                        // A tapped text field gets the focus, as the phone reports it (again when it has it).
                        if (campo.IsFocused)
                            campo.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                        campo.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        return;
                    }
                    if (atual is CheckBox caixa)
                    {
                        // A checkbox or switch flips its state, which raises its own change event.
                        caixa.IsChecked = !caixa.IsChecked;
                        return;
                    }
                    if (atual is Switch chave)
                    {
                        chave.IsToggled = !chave.IsToggled;
                        return;
                    }
                    if (atual is Button botao)
                    {
                        botao.SendClicked();
                        return;
                    }
                    // Other controls with a public parameterless SendClicked are clicked through
                    // reflection.
                    var enviarClique = atual.GetType().GetMethod("SendClicked", Type.EmptyTypes);
                    if (enviarClique != null)
                    {
                        enviarClique.Invoke(atual, null);
                        return;
                    }
                    if (atual is View view)
                    {
                        var toques = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                        if (toques.Any())
                        {
                            // Every tap recognizer on the view fires, in the order they were
                            // added.
                            foreach (var toque in toques)
                                toque.SendTapped(view);
                            return;
                        }
                    }
                }
                // A named container (frame, grid) taps the one tappable view inside it.
                var dentro = TodosElementos(elemento).Where(e => e is Button || TemToque(e)).ToList();
                if (dentro.Count == 1)
                {
                    Acionar(dentro[0], nome);
                    return;
                }
                throw new InvalidOperationException($"\"{nome}\" cannot be tapped");
            });
        }

        /// <summary>Taps row <paramref name="indice"/> of a list (ListView: ItemTapped and ItemSelected).</summary>
        public void TocarLinha(string nomeLista, int indice)
        {
            // If no list has that name, nomeLista is taken as the text or icon file of something
            // inside row indice of a list on the page instead.
            var elemento = Achar(nomeLista);
            if (elemento == null)
            {
                TocarNaLinha(nomeLista, indice);
                return;
            }
            plataforma.Laco.Invocar(() =>
            {
                // A disabled list takes no row taps.
                if (elemento is VisualElement ve && !ve.IsEnabled)
                    throw new InvalidOperationException($"\"{nomeLista}\" is disabled");

                if (elemento is ListView lista)
                {
                    var celulas = CelulasDaLista(lista);
                    if (indice < 0 || indice >= celulas.Count)
                        throw new InvalidOperationException($"\"{nomeLista}\" has no row {indice}");
                    var celula = celulas[indice];
                    var itens = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                    // A grouped list reports its tap as group and row within the group. For groups
                    // of 2 and 3 rows, flat row 3 goes past group 0 (3 ≥ 2, leaving 1) and stops
                    // in group 1 (1 < 3), giving group 1, row 1.
                    if (lista.IsGroupingEnabled)
                    {
                        int grupo = 0, resto = indice;
                        while (resto >= itens.GetGroup(grupo).Count)
                            resto -= itens.GetGroup(grupo++).Count;
                        lista.NotifyRowTapped(grupo, resto, celula);
                    }
                    else
                        lista.NotifyRowTapped(indice, celula);
                    return;
                }

                // The list stand-in (SfListView) is tapped through its SendItemTapped(row).
                var itensLista = ListaDeItens(elemento)?.Cast<object>().ToList();
                var tocarItem = elemento.GetType().GetMethod("SendItemTapped", new[] { typeof(int) });
                if (itensLista == null || tocarItem == null)
                    throw new InvalidOperationException($"\"{nomeLista}\" is not a list");
                // The row index is checked against the item count before the control is called, so
                // the control never sees one out of range.
                if (indice < 0 || indice >= itensLista.Count)
                    throw new InvalidOperationException($"\"{nomeLista}\" has no row {indice}");
                tocarItem.Invoke(elemento, new object[] { indice });
            });
        }

        /// <summary>Taps the button (by its text or icon file) or row menu item (context action) named <paramref name="nome"/> in row <paramref name="indice"/> of a list on the page.</summary>
        void TocarNaLinha(string nome, int indice)
        {
            // The target is searched inside Invocar, but Acionar runs after it, because Acionar
            // does its own Invocar.
            var alvo = plataforma.Laco.Invocar(() =>
            {
                var pagina = PlataformaHost.PaginaNoTopo();
                // Every visible ListView on the top page is searched in order, and lists with
                // fewer rows than indice are skipped.
                foreach (var lista in ElementosVisiveis(pagina).OfType<ListView>())
                {
                    var celulas = CelulasDaLista(lista);
                    if (indice < 0 || indice >= celulas.Count)
                        continue;
                    var celula = celulas[indice];
                    // A context action whose text matches, ignoring case, is chosen before any
                    // view in the row.
                    var acao = celula.ContextActions.FirstOrDefault(m => string.Equals(m.Text, nome, StringComparison.OrdinalIgnoreCase));
                    if (acao != null)
                        return (Element)acao;
                    if (celula is ViewCell vc)
                    {
                        // In a view cell, the first visible button or tappable view whose text
                        // matches or which contains an image with that exact file name is taken.
                        var botao = new[] { (Element)vc.View }.Concat(TodosElementos(vc.View))
                            .FirstOrDefault(e => (!(e is VisualElement ve) || ve.IsVisible) && (e is Button || TemToque(e))
                                && (string.Equals(TextoDe(e), nome, StringComparison.OrdinalIgnoreCase) || TodosElementos(e).OfType<Image>().Any(i => (i.Source as FileImageSource)?.File == nome)));
                        if (botao != null)
                            return botao;
                    }
                }
                return null;
            });
            Acionar(alvo ?? throw new InvalidOperationException($"no view \"{nome}\" in row {indice} of a list on the page on top"), nome);
        }


        /// <summary>Long-presses row <paramref name="indice"/> of a ListView and taps its context action <paramref name="acao"/> (by text).</summary>
        public void MenuDaLinha(string nomeLista, int indice, string acao)
        {
            // The list is found by name first, so a name that does not exist fails with
            // AcharOuFalhar's message.
            var elemento = AcharOuFalhar(nomeLista);
            plataforma.Laco.Invocar(() =>
            {
                if (!(elemento is ListView lista))
                    throw new InvalidOperationException($"\"{nomeLista}\" is not a list with row menus");
                var celulas = CelulasDaLista(lista);
                if (indice < 0 || indice >= celulas.Count)
                    throw new InvalidOperationException($"\"{nomeLista}\" has no row {indice}");
                // The context actions are the menu a long press would open, and activating an item
                // runs the action the way choosing it from that menu would.
                var itens = celulas[indice].ContextActions;
                var item = itens.FirstOrDefault(m => string.Equals(m.Text, acao, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"row {indice} has no menu \"{acao}\"; its menu: {string.Join(", ", itens.Select(m => m.Text))}");
                ((IMenuItemController)item).Activate();
            });
        }

        /// <summary>Opens tab <paramref name="indice"/> of the tabbed page on top.</summary>
        public void Aba(int indice) => plataforma.Laco.Invocar(() =>
        {
            // The last tabbed page among the shown pages is the innermost one, so with nested tab
            // pages the inner tabs are switched.
            var abas = PlataformaHost.PaginasMostradas().OfType<TabbedPage>().LastOrDefault()
                ?? throw new InvalidOperationException("no tabbed page is shown");
            if (indice < 0 || indice >= abas.Children.Count)
                throw new InvalidOperationException($"there is no tab {indice}");
            abas.CurrentPage = abas.Children[indice];
        });


        /// <summary>
        /// Taps, inside row <paramref name="indice"/> of a ListView, a view or an item of the row's long-press menu
        /// (context actions) whose AutomationId, type name, text or image file is <paramref name="nome"/>; the
        /// <paramref name="ocorrencia"/>-th (0-based) when several match.
        /// </summary>
        public void TocarNaLinha(string nomeLista, int indice, string nome, int ocorrencia = 0)
        {
            // Only a ListView is accepted here, since rows are reached through its cells.
            var lista = AcharOuFalhar(nomeLista) as ListView
                ?? throw new InvalidOperationException($"\"{nomeLista}\" is not a list with rows to open");
            var alvo = plataforma.Laco.Invocar(() =>
            {
                var celulas = CelulasDaLista(lista);
                if (indice < 0 || indice >= celulas.Count)
                    throw new InvalidOperationException($"\"{nomeLista}\" has no row {indice}");
                var celula = celulas[indice];
                // Names come from the cell's own scope, because the template's x:Names live in the
                // cell and not in the page.
                var nomes = NomesDe(celula);
                // Context actions come first, then the visible views of the cell in tree order.
                // Each matches by x:Name, AutomationId, type name, text ignoring case, or image
                // file.
                var achados = celula.ContextActions.Cast<Element>().Concat(ElementosVisiveis(celula))
                    .Where(e => nomes.TryGetValue(e, out var n) && n == nome || e.AutomationId == nome || e.GetType().Name == nome || string.Equals(TextoDe(e), nome, StringComparison.OrdinalIgnoreCase)
                                || (e as Image)?.Source is FileImageSource arquivo && arquivo.File == nome)
                    .ToList();
                // With two star images in the row, "ic_star.png" with ocorrencia 1 taps the
                // second.
                if (ocorrencia < 0 || ocorrencia >= achados.Count)
                    throw new InvalidOperationException($"row {indice} of \"{nomeLista}\" has no \"{nome}\" {ocorrencia}");
                return achados[ocorrencia];
            });
            // The found element gets the same redirect and enabled checks as any other tap.
            Acionar(alvo, nome);
        }

        /// <summary>Drags row <paramref name="de"/> of a list (the list stand-in) and drops it at row <paramref name="para"/>.</summary>
        public void Arrastar(string nomeLista, int de, int para)
        {
            var elemento = AcharOuFalhar(nomeLista);
            plataforma.Laco.Invocar(() =>
            {
                // Dragging needs a public SendItemDragged(int, int) on the control, which a
                // ListView does not have.
                var arrastar = elemento.GetType().GetMethod("SendItemDragged", new[] { typeof(int), typeof(int) })
                    ?? throw new InvalidOperationException($"\"{nomeLista}\" has no rows to drag");
                var itens = ListaDeItens(elemento).Cast<object>().Count();
                // Both rows must exist among the items, so with 3 items, 0 to 2 is allowed and 0
                // to 3 throws.
                if (de < 0 || de >= itens || para < 0 || para >= itens)
                    throw new InvalidOperationException($"\"{nomeLista}\" has no rows {de} and {para}");
                // A false result from the control means dragging is turned off, which is reported
                // rather than ignored.
                if (!(bool)arrastar.Invoke(elemento, new object[] { de, para }))
                    throw new InvalidOperationException($"dragging is off in \"{nomeLista}\"");
            });
        }

        /// <summary>Types the text into an entry, editor or search bar (replacing its text).</summary>
        public void Digitar(string nome, string texto)
        {
            // Only input views take text; a name that finds a label or button fails below.
            var elemento = AcharOuFalhar(nome);
            plataforma.Laco.Invocar(() =>
            {
                if (!(elemento is InputView entrada))
                    throw new InvalidOperationException($"\"{nome}\" is not a text input");
                // A read-only field is refused like a disabled one.
                if (!entrada.IsEnabled || entrada.IsReadOnly)
                    throw new InvalidOperationException($"\"{nome}\" is disabled");
                // The whole text is replaced in one step, so a single change event carries the
                // final value.
                entrada.Text = texto;
            });
        }

        /// <summary>Picks item <paramref name="indice"/> of a picker.</summary>
        public void Escolher(string nome, int indice)
        {
            // The index counts the same entries that Descrever lists for the picker.
            var elemento = AcharOuFalhar(nome);
            plataforma.Laco.Invocar(() =>
            {
                if (!(elemento is Picker seletor))
                    throw new InvalidOperationException($"\"{nome}\" is not a picker");
                if (!seletor.IsEnabled)
                    throw new InvalidOperationException($"\"{nome}\" is disabled");
                // Bounds come from ItensDoPicker, which honours ItemsSource, so the limit matches
                // what the picker shows.
                if (indice < 0 || indice >= ItensDoPicker(seletor).Count)
                    throw new InvalidOperationException($"\"{nome}\" has no item {indice}");
                seletor.SelectedIndex = indice;
            });
        }

        /// <summary>The phone's back button: an open menu closes, else the page on top handles it, else the modal page pops.</summary>
        public void Voltar() => plataforma.Laco.Invocar(() =>
        {
            // The back button acts on the modal page on top if there is one, else on the main
            // page.
            var app = Application.Current;
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            var raiz = modal ?? app.MainPage;
            // An open flyout menu closes first, as the phone's drawer does.
            var menuAberto = PlataformaHost.PaginasMostradas().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            // The first presented flyout among the shown pages is closed, and the back press stops
            // there.
            if (menuAberto != null)
            {
                menuAberto.IsPresented = false;
                return;
            }
            // A page that overrides OnBackButtonPressed and returns true handles the back press
            // itself.
            if (raiz.SendBackButtonPressed())
                return;
            // The pop is started without waiting for it to finish.
            if (modal != null)
                app.MainPage.Navigation.PopModalAsync();
            else
                throw new InvalidOperationException("back on the first page would close the app");
        });

        #endregion

        #region Dialogs

        /// <summary>
        /// Every dialog action works on the dialog that PlataformaHost reports as on top, and fails
        /// if none is open.
        /// </summary>
        Dialogo DialogoOuFalhar() =>
            plataforma.DialogoNoTopo ?? throw new InvalidOperationException("no alert is open");

        /// <summary>The accept button of the alert on top (its only button if it has one).</summary>
        public void Ok()
        {
            var dialogo = DialogoOuFalhar();
            // A dialog without Alerta is an action sheet, which has choices instead of an accept
            // button.
            if (dialogo.Alerta == null)
                throw new InvalidOperationException("the action sheet on top has no ok; use choose N or cancel");
            // An alert with an accept button answers true. One with only a cancel button has a
            // null Accept, so its one button answers false.
            plataforma.Responder(dialogo, d => d.Alerta.SetResult(d.Alerta.Accept != null));
        }

        /// <summary>The cancel button of the alert or action sheet on top.</summary>
        public void Cancelar()
        {
            var dialogo = DialogoOuFalhar();
            if (dialogo.Alerta != null)
            {
                // An alert with only one button has no cancel; Ok answers it.
                if (dialogo.Alerta.Cancel == null)
                    throw new InvalidOperationException("the alert on top has no cancel button");
                plataforma.Responder(dialogo, d => d.Alerta.SetResult(false));
            }
            else
                plataforma.Responder(dialogo, d => d.Folha.SetResult(d.Folha.Cancel));
        }

        /// <summary>Choice <paramref name="indice"/> of the action sheet on top.</summary>
        public void Opcao(int indice)
        {
            var dialogo = DialogoOuFalhar();
            if (dialogo.Folha == null)
                throw new InvalidOperationException("the dialog on top is an alert; use ok or cancel");
            // The choices are read outside the answer so that the index check and the answer use
            // the same list.
            var opcoes = dialogo.Opcoes;
            if (indice < 0 || indice >= opcoes.Count)
                throw new InvalidOperationException($"the action sheet has no choice {indice}");
            // The answer is the text of the chosen choice, as DisplayActionSheet returns it.
            plataforma.Responder(dialogo, d => d.Folha.SetResult(opcoes[indice]));
        }

        #endregion
    }
}
