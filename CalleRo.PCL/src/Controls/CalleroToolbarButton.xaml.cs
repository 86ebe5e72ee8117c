/*
 * Code-behind for a XAML button whose image element, imgBotao, is declared in markup. Both
 * properties push their value onto imgBotao, so they may only be set after InitializeComponent has
 * created it.
 */
using CalleRo.PCL.Langs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalleroToolbarButton
    {
        private ImageSource ImgSource_;
        public ImageSource ImgSource
        {
            get
            {
                return ImgSource_;
            }

            set
            {
                imgBotao.Source = value;
                ImgSource_ = value;
            }
        }

        private int ImgSize_;
        public int ImgSize
        {
            get
            {
                return ImgSize_;
            }

            set
            {
                // The size is capped at 35 with no lower bound: 48 becomes 35, while 20 or a
                // negative value passes through unchanged. Height and width then read the capped
                // value, keeping the image square.
                ImgSize_ = value >= 35 ? 35 : value;
                imgBotao.HeightRequest = ImgSize;
                imgBotao.WidthRequest = ImgSize;
            }
        }

        public CalleroToolbarButton()
        {
            InitializeComponent();
        }
    }
}
