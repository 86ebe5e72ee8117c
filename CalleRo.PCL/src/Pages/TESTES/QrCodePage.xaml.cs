
/*
 * Opens a QR scanner page modally on each button click and shows the string its BarcodeReaded
 * event delivers in lblResultado.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TESTES
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrCodePage : ContentPage
    {
        public QrCodePage()
        {
            InitializeComponent();
        }

        void btnQrcode_Clicked(object sender, System.EventArgs e)
        {
            QrCodeView qrView = new QrCodeView();
            // Each click creates a fresh view and subscription, subscribed before the view is
            // shown.
            qrView.BarcodeReaded += QRView_BarcodeReaded;
            Navigation.PushModalAsync(qrView);
        }

        private void QRView_BarcodeReaded(object sender, string e)
        {
            // The label update is queued to the UI thread, since the event may be raised from
            // another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblResultado.Text = e;
            });
        }
    }
}
