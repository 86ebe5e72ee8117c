// Stand-in for SfListView of the Syncfusion list view (Syncfusion.ListView.XForms), which NuGet does not serve.
// It shows ItemsSource through ItemTemplate (one column, or SpanCount columns with a GridLayout), between the
// header and footer templates. There is no touch here: a host taps row N with SendItemTapped and drags a row
// with SendItemDragged, as a renderer would on a phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, antigo, novo) => ((SfListView)b).TrocarFonte(antigo as IEnumerable, novo as IEnumerable));

        // The rows in the order shown (a copy of ItemsSource; a drag without UpdateSource moves only these).
        List<object> itens = new List<object>();
        readonly StackLayout pilha = new StackLayout { Spacing = 0 };
        DataTemplate itemTemplate, headerTemplate, footerTemplate;
        AutoFitMode autoFitMode;
        LayoutBase layoutManager;
        Thickness itemSpacing;
        double headerSize = -1, footerSize = -1, itemSize = -1;

        public SfListView()
        {
            Content = new ScrollView { Content = pilha };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate { get { return itemTemplate; } set { itemTemplate = value; Montar(); } }
        public DataTemplate HeaderTemplate { get { return headerTemplate; } set { headerTemplate = value; Montar(); } }
        public DataTemplate FooterTemplate { get { return footerTemplate; } set { footerTemplate = value; Montar(); } }
        // Shown by a phone while a row is dragged; a drag here is instantaneous, so it is kept only.
        public DataTemplate DragItemTemplate { get; set; }
        // Kept only: no caller reads a selection.
        public SelectionMode SelectionMode { get; set; }
        // DynamicHeight: rows as tall as their content; None: rows ItemSize tall.
        public AutoFitMode AutoFitMode { get { return autoFitMode; } set { autoFitMode = value; Montar(); } }
        public DragStartMode DragStartMode { get; set; }
        public DragDropController DragDropController { get; set; } = new DragDropController();
        public LayoutBase LayoutManager { get { return layoutManager; } set { layoutManager = value; Montar(); } }
        public Thickness ItemSpacing { get { return itemSpacing; } set { itemSpacing = value; Montar(); } }
        public double HeaderSize { get { return headerSize; } set { headerSize = value; Montar(); } }
        public double FooterSize { get { return footerSize; } set { footerSize = value; Montar(); } }
        public double ItemSize { get { return itemSize; } set { itemSize = value; Montar(); } }
        public AutoScroller AutoScroller { get; } = new AutoScroller();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>Taps the row at <paramref name="indice"/> (0-based, in the order shown).</summary>
        public void SendItemTapped(int indice)
        {
            if (indice < 0 || indice >= itens.Count)
                throw new ArgumentOutOfRangeException(nameof(indice));
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(ItemType.Record, itens[indice]));
        }

        /// <summary>
        /// Drags the row at <paramref name="de"/> and drops it at <paramref name="para"/> (0-based, in the order shown).
        /// Returns false when DragStartMode is None (dragging is off). With DragDropController.UpdateSource the item
        /// is moved inside ItemsSource too.
        /// </summary>
        public bool SendItemDragged(int de, int para)
        {
            if (DragStartMode == DragStartMode.None)
                return false;
            if (de < 0 || de >= itens.Count)
                throw new ArgumentOutOfRangeException(nameof(de));
            if (para < 0 || para >= itens.Count)
                throw new ArgumentOutOfRangeException(nameof(para));

            ItemDragging?.Invoke(this, new ItemDraggingEventArgs());
            if (de == para)
                return true;

            var item = itens[de];
            var alvo = itens[para];
            itens.RemoveAt(de);
            itens.Insert(para, item);
            var lista = ItemsSource as IList;
            if (DragDropController != null && DragDropController.UpdateSource && lista != null)
            {
                var fonteNotifica = lista as INotifyCollectionChanged;
                if (fonteNotifica != null) fonteNotifica.CollectionChanged -= FonteAlterada;
                lista.RemoveAt(lista.IndexOf(item));
                lista.Insert(lista.IndexOf(alvo) + (de < para ? 1 : 0), item);
                if (fonteNotifica != null) fonteNotifica.CollectionChanged += FonteAlterada;
            }
            Montar();
            return true;
        }

        void TrocarFonte(IEnumerable antiga, IEnumerable nova)
        {
            if (antiga is INotifyCollectionChanged a) a.CollectionChanged -= FonteAlterada;
            if (nova is INotifyCollectionChanged n) n.CollectionChanged += FonteAlterada;
            Recarregar();
        }

        void FonteAlterada(object sender, NotifyCollectionChangedEventArgs e) => Recarregar();

        void Recarregar()
        {
            itens = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Montar();
        }

        void Montar()
        {
            pilha.Children.Clear();
            if (HeaderTemplate != null)
                pilha.Children.Add(Criar(HeaderTemplate, null, HeaderSize));

            int colunas = Math.Max(1, (LayoutManager as GridLayout)?.SpanCount ?? 1);
            var grade = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            for (int c = 0; c < colunas; c++)
                grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int r = 0; r < (itens.Count + colunas - 1) / colunas; r++)
                grade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (ItemTemplate != null)
            {
                for (int i = 0; i < itens.Count; i++)
                {
                    // ItemSpacing goes around each row, outside the template's own margins.
                    var linha = new ContentView { Padding = ItemSpacing, Content = Criar(ItemTemplate, itens[i], -1) };
                    if (AutoFitMode == AutoFitMode.None && ItemSize >= 0)
                        linha.HeightRequest = ItemSize;
                    linha.BindingContext = itens[i];
                    grade.Children.Add(linha, i % colunas, i / colunas);
                }
            }
            pilha.Children.Add(grade);

            if (FooterTemplate != null)
                pilha.Children.Add(Criar(FooterTemplate, null, FooterSize));
        }

        // Header and footer get the list's own binding context (inherited); rows get their item.
        View Criar(DataTemplate modelo, object item, double altura)
        {
            var escolhido = modelo is DataTemplateSelector seletor ? seletor.SelectTemplate(item, this) : modelo;
            var conteudo = escolhido.CreateContent();
            var visao = conteudo as View ?? (conteudo as ViewCell)?.View
                ?? throw new InvalidOperationException("O template deve criar uma View ou ViewCell.");
            if (altura >= 0)
                visao.HeightRequest = altura;
            return visao;
        }
    }
}
