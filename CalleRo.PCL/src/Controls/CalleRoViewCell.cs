/*
 * Builds a fixed-height list cell in code. The cell is a light-gray column holding a thin top
 * rule, two icon-and-label rows, a right-aligned header with two localized captions, and a bottom
 * rule. The two text labels bind relative to the cell's BindingContext, so each list item is
 * expected to expose a Unidade object with _Hierarquia and Descricao. The captions come from
 * LangHelperPCL.GetText once, each time a cell is constructed.
 */
using CalleRo.PCL.Langs;
using Xamarin.Forms;

namespace CalleRo.PCL.Controls
{
    public class CalleRoViewCell : ViewCell
    {
        public CalleRoViewCell()
        {
            // Cell Height and the outer StackLayout's HeightRequest are both 115, so change them
            // together.
            Height = 115;
            StyleId = "none";

            var icoHierarquia = new Image
            {
                WidthRequest = 32,
                HeightRequest = 32,
                Source = "IconeHierarquia.png"
            };

            var icoUnidade = new Image
            {
                WidthRequest = 32,
                HeightRequest = 32,
                Source = "IconeUnidade.png"
            };

            var hierarquia = new Label()
            {
                TextColor = Color.Black,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(7, 0, 0, 0),
            };
            // The path is resolved against the item set as BindingContext, so the label stays
            // empty until an item with a Unidade is assigned.
            hierarquia.SetBinding(Label.TextProperty, "Unidade._Hierarquia");

            var descricao = new Label()
            {
                TextColor = Color.Black,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(7, 0, 0, 0),
            };
            descricao.SetBinding(Label.TextProperty, "Unidade.Descricao");
            
            // Caption text is looked up once when the cell is built and is not bound, so it does
            // not change with the item shown.
            var Antes = new Label()
            {
                Text = LangHelperPCL.GetText("LBLAntes"),
                FontSize = 14,
                WidthRequest = 64,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var Depois = new Label()
            {
                Text = LangHelperPCL.GetText("LBLDepois"),
                FontSize = 14,
                WidthRequest = 64,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            
            // StartAndExpand on the rows and EndAndExpand on the bottom rule push any spare height
            // between the content and the bottom rule.
            var slHierarquia = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(7, 15, 7, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { icoHierarquia, hierarquia }
            };
            
            var slUnidade = new StackLayout()
            {
                Margin = new Thickness(7, 10, 7, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { icoUnidade, descricao },
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            // The header sits against the right edge, 20 units in. Its width is 64 + 10 + 64 = 138
            // units, from the two caption widths plus the spacing.
            var slCabecalho = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 20, 10),
                Spacing = 10,
                Children = { Antes, Depois },
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            
            // The top rule is gray and the bottom rule is black. Each is one unit high and
            // stretched across the full width.
            var BoxTop = new BoxView()
            {
                Color = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 1
            };
            
            var BoxBottom = new BoxView()
            {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 1
            };

            // Spacing 0 lets the rules sit flush against the rows. The vertical gaps come only
            // from the inner rows' top margins (15 and 10) and the header's 10-unit bottom margin.
            var TopMostStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromRgb(235, 235, 235),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 115,
                Children = { BoxTop, slHierarquia, slUnidade, slCabecalho, BoxBottom }
            };

            // Assigning View last hands the fully assembled tree to the cell.
            View = TopMostStackLayout;
        }
    }
}
