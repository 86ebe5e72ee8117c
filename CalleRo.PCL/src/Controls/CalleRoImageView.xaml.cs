/*
 * Wraps a Grid holding an image, a fallback image and an activity indicator, and exposes
 * properties whose setters forward each value to those child elements while keeping a copy for the
 * getters. The children come from the compiled XAML, so the setters work only after the
 * constructor has run.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CalleRoImageView : Grid
    {
        ImageSource _ImageSource;
        public ImageSource ImageSource
        {
            get
            {
                return _ImageSource;
            }
            set
            {
                img.Source = value;
                // A null source hides img entirely instead of leaving an empty element visible.
                img.IsVisible = value != null;
                _ImageSource = value;
            }
        }

        ImageSource EmptyImagesource_;
        public ImageSource EmptyImagesource
        {
            get
            {
                return EmptyImagesource_;
            }
            set
            {
                EmptyImagesource_ = value;
                imgempty.Source = value;
            }
        }
        int _ActivityIndicatorSize;
        public int ActivityIndicatorSize
        {
            get
            {
                return _ActivityIndicatorSize;
            }
            set
            {
                // One value sets both height and width, so the indicator stays square; for
                // example, 40 requests 40 by 40.
                act.HeightRequest = value;
                act.WidthRequest = value;
                _ActivityIndicatorSize = value;
            }
        }

        Color _LoadingActivityColor;
        public Color LoadingActivityColor
        {
            get
            {
                return _LoadingActivityColor;
            }
            set
            {
                act.Color = value;
                _LoadingActivityColor = value;
            }
        }

        public int Tag { get; set; }
		public CalleRoImageView ()
		{
			InitializeComponent ();
		}
	}
}
