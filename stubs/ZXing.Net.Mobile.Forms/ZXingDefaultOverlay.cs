// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay: the texts shown over the camera view.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label topo = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label rodape = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };

        public ZXingDefaultOverlay()
        {
            Children.Add(topo);
            Children.Add(rodape);
        }

        public string TopText
        {
            get => topo.Text;
            set => topo.Text = value;
        }

        public string BottomText
        {
            get => rodape.Text;
            set => rodape.Text = value;
        }

        /// <summary>
        /// Only stored here, and no flash button is drawn, unlike ZXing.Net.Mobile, whose overlay
        /// shows one when this is true.
        /// </summary>
        public bool ShowFlashButton { get; set; }
    }
}
