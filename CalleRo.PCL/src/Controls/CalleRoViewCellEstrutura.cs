/*
 * Builds a list cell that shows an organizational unit, its hierarchy and a boxed risk value, all
 * read from the bound item's Unidade. The constructor assembles a gray divider line, a unit row
 * and a hierarchy row that ends in the risk badge, binding each label by path to the cell's
 * binding context. The risk label's property-change handler then rewrites each bound value with
 * one decimal and turns the text red when it is above 1.
 */
using CalleRo.PCL.Langs;
using System;
using Xamarin.Forms;

namespace CalleRo.PCL.Controls
{
    public class CalleRoViewCellEstrutura : ViewCell
    {
        public CalleRoViewCellEstrutura()
        {
            // Matches the HeightRequest of 100 on the outer stack that becomes View.
            Height = 100;
             
            StyleId = "none";

            var imgHierarquia = new Image() { WidthRequest = 32, HeightRequest = 32, Source = "IconeHierarquia.png" };
            var imgUnidade = new Image() { WidthRequest = 32, HeightRequest = 32, Source = "IconeUnidade.png" };

            var lblHierarquia = new Label()
            {
                TextColor = Color.Black,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(7, 0, 0, 0)
            };

            // Paths resolve against the cell's BindingContext, which must expose Unidade; if a
            // path cannot be resolved, the label text stays unset.
            lblHierarquia.SetBinding(Label.TextProperty, "Unidade._Hierarquia");

            var lblUnidade = new Label()
            {
                TextColor = Color.Black,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(7, 0, 0, 0)
            };

            lblUnidade.SetBinding(Label.TextProperty, "Unidade.Descricao");

            var slDadosHierarquia = new StackLayout
            {
                HeightRequest = 50,
                Margin = new Thickness(7, 0, 7, 0),
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { imgHierarquia, lblHierarquia }
            };

            var slDadosUnidade = new StackLayout
            {
                HeightRequest = 50,
                Margin = new Thickness(7, 0, 7, 0),
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { imgUnidade, lblUnidade }
            };

            var bvNovaUnidade = new BoxView
            {
                Color = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 1
            };

            // The gray background with 1-unit padding and zero spacing shows only as a thin border
            // around the two white labels stacked inside.
            var slRiscoPresente = new StackLayout
            {
                HeightRequest = 35,
                WidthRequest = 40,
                BackgroundColor = Color.Gray,
                Padding = new Thickness(1),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
            };

            var lblRisco = new CalleRoLabel()
            {
                Text = LangHelperPCL.GetText("lblRisco"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                FontSize = 9,
                FontAttributes = FontAttributes.Bold,
                ClassId = "Negrito"
            };

            // Starts empty and is filled by the binding below; the font is larger on platforms
            // other than Android.
            var lblRiscoPresente = new CalleRoLabel()
            {
                Text = "",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                FontSize = Device.RuntimePlatform == "Android" ? 12 : 14,
                ClassId = "Negrito"
                };

             
            // The handler is attached before the binding, so the first bound value also goes
            // through it.
            lblRiscoPresente.PropertyChanged += LabelRisco_PropertyChanged;

            // F2 gives two decimals, so a value of 1.5 arrives as "1.50" before the handler
            // shortens it.
            lblRiscoPresente.SetBinding(Label.TextProperty, new Binding("Unidade.FatorRiscoPresente", stringFormat: "{0:F2}"));

            slRiscoPresente.Children.Add(lblRisco);
            slRiscoPresente.Children.Add(lblRiscoPresente);

            // It is added after the icon and label, and its End alignment keeps the badge at the
            // right end of the hierarchy row.
            slDadosHierarquia.Children.Add(slRiscoPresente);

            var slLinhaBranca = new StackLayout()
            {
                Spacing = 0,
                BackgroundColor = Color.FromRgb(235, 235, 235),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100
            };

            // The add order sets the vertical layout: the divider on top, then the unit row, then
            // the hierarchy row.
            slLinhaBranca.Children.Add(bvNovaUnidade);
            slLinhaBranca.Children.Add(slDadosUnidade);
            slLinhaBranca.Children.Add(slDadosHierarquia);
            View = slLinhaBranca;

        }

        /// <summary>
        /// Runs on every property change of the label, not only Text, and does nothing while Text
        /// is null or empty.
        /// </summary>
        private void LabelRisco_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any conversion error, such as non-numeric text, is caught and ignored, and the label
            // keeps its current text and color.
            try
            {
                var label = sender as CalleRoLabel;
                if (!String.IsNullOrEmpty(label.Text))
                {
                    // Parsed with the current culture, the same one the F2 format used. Example:
                    // "1.50" gives 1.5, which is above 1, so the text turns red and is rewritten
                    // as "1.5". That rewrite raises this handler once more, but "1.5" formats to
                    // the same text, so the cycle ends. "1.00" is rewritten as "1.0" and keeps its
                    // existing color.
                    if (Convert.ToDouble(label.Text) > 1)
                     {
                        label.TextColor = Color.Red;
                    }
                    ((IElementController)label).SetValueFromRenderer(Label.TextProperty, Convert.ToDouble(label.Text).ToString("N1"));
                }
            }
            catch (Exception)
            {
                
            }
        }
    }
}
