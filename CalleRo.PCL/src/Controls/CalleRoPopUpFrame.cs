/*
 * Shows a message with an animated trailing ellipsis beside a rotating set of images, inside a
 * white frame with a black 1-unit border. The constructor stacks every image, hidden, at the right
 * of an AbsoluteLayout with the label on the left. AnimarPopUp reveals the first image and starts
 * two fire-and-forget loops that run only while Sincronismo stays true; setting it false ends each
 * loop after its current delay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalleRo.PCL.Controls
{
    public class CalleRoPopUpFrame : Frame
    {
        private Label LBLPopUp { get; set; }
        private Image[] FrmImages { get; set; }
        /// <summary>
        /// Loop flag read by both effect loops on every pass; if it is false when AnimarPopUp runs,
        /// only the first image appears and the text never animates.
        /// </summary>
        public Boolean Sincronismo { get; set; }

        public CalleRoPopUpFrame(string TxtPopup, string[] ImgPaths, Boolean Sync)
        {
            Sincronismo = Sync;
            CornerRadius = 10;
            Padding = 1;
            BackgroundColor = Color.Black;
            HeightRequest = 60;
            WidthRequest = 250;
            HasShadow = true;

            Frame frame = new Frame
            {
                Padding = 0,
                CornerRadius = CornerRadius,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var canvasView = new AbsoluteLayout
            {
                Margin = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // An empty ImgPaths builds fine but makes AnimarPopUp throw at First().
            FrmImages = new Image[ImgPaths.Count()];
            for (var x = 0; x < ImgPaths.Count(); x++)
            {
                FrmImages[x] = new Image { Source = ImgPaths[x], IsVisible = false };
                // All images share the same 50x50 slot at the right edge, so only the visible one
                // is seen.
                AbsoluteLayout.SetLayoutBounds(FrmImages[x], new Rectangle(1, 0.5, 50, 50));
                AbsoluteLayout.SetLayoutFlags(FrmImages[x], AbsoluteLayoutFlags.PositionProportional);
                canvasView.Children.Add(FrmImages[x]);
            }

            LBLPopUp = new Label
            {
                Text = TxtPopup,
                FontSize = TxtPopup.Length > 14 ? 16 : 18,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            AbsoluteLayout.SetLayoutBounds(LBLPopUp, new Rectangle(0, 0.5, 170, 50));
            AbsoluteLayout.SetLayoutFlags(LBLPopUp, AbsoluteLayoutFlags.PositionProportional);
            canvasView.Children.Add(LBLPopUp);

            frame.Content = canvasView;
            Content = frame;

            // These bounds take effect only when the popup sits in an AbsoluteLayout, where they
            // center it at 250x60.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 0.5, 250, 60));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        public void AnimarPopUp()
        {
            LabelEffect();
            FrmImages.First().IsVisible = true;
            if (FrmImages.Count() > 1)
            {
                ImageEffect();
            }
        }

        /// <summary>
        /// With three images the cycle runs: hide 0 and show 1, hide 1 and show 2, hide 2 and show
        /// 0, then repeats.
        /// </summary>
        private async void ImageEffect()
        {
            int Index = 1;
            while (Sincronismo)
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FrmImages[Index == 0 ? FrmImages.Count() - 1 : Index - 1].IsVisible = false;
                        FrmImages[Index].IsVisible = true;
                        // Index wraps from the last image back to 0.
                        Index = Index == FrmImages.Count() - 1 ? 0 : ++Index;
                    });
                });
                await Task.Delay(500);
            }
        }

        private async void LabelEffect()
        {
            // The original text matches no padded form, so the first tick appends three spaces;
            // each suffix stays three characters long.
            string StrAux = LBLPopUp.Text;
            while (Sincronismo)
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LBLPopUp.Text = LBLPopUp.Text == StrAux + "   " ? StrAux + ".  " :
                            LBLPopUp.Text == StrAux + ".  " ? StrAux + ".. " :
                            LBLPopUp.Text == StrAux + ".. " ? StrAux + "..." : StrAux + "   ";
                    });
                });
                await Task.Delay(400);
            }
        }
    }


}
