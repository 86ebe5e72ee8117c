/*
 * Builds the DataTemplate for unit list cells: each cell shows a fixed icon beside a label bound
 * to the item's Descricao, stacked inside a padded layout and wrapped in a shadowed,
 * square-cornered Frame. The label style is found through BuscarRecurso, which checks the page's
 * own resources before the application-wide dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    public partial class ProcessoWCM : ContentPage
    {
        public delegate void SalvarClicado();

        private DataTemplate CriarTemplateUnidade()
        {
            // The factory lambda runs for each cell created, so every item gets its own view tree,
            // with the list item as its binding context.
            return new DataTemplate(() =>
            {
                var icone = new Image
                {
                    Source = "IconeUnidade.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                var descricao = new Label
                {
                    Style = (Style)BuscarRecurso("LabelNormal"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is resolved against each item at runtime, so the label shows whatever
                // Descricao the bound item exposes.
                descricao.SetBinding(Label.TextProperty, "Descricao");

                var linha = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.Center
                };
                linha.Children.Add(icone);
                linha.Children.Add(descricao);

                var conteudo = new StackLayout
                {
                    Padding = new Thickness(10, 20),
                    Spacing = 15
                };
                conteudo.Children.Add(linha);

                // Zero padding with no corner radius gives a flat card, and the 5-unit horizontal
                // margin keeps cards off the list edges.
                return new Frame
                {
                    HasShadow = true,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 0),
                    CornerRadius = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = conteudo
                };
            });
        }

        private object BuscarRecurso(string chave)
        {
            object valor;
            // Page-level resources win; the null check skips the lookup when the page has no
            // dictionary.
            if (Resources != null && Resources.TryGetValue(chave, out valor))
                return valor;
            // If the key is in neither dictionary, the indexer throws KeyNotFoundException.
            return Application.Current.Resources[chave];
        }
    }
}
