/*
 * Modal page that scans only QR codes with the back camera. Scanning runs only while the page is
 * visible. The first result stops analysis, raises BarcodeReaded with the decoded text and closes
 * the page. An abort button closes the page without raising the event.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CalleRo.PCL.Pages.TESTES
{
    [XamlCompilation(XamlCompilationOptions.Compile)]  
    public partial class QrCodeView : ContentPage
    {
        public event EventHandler<string> BarcodeReaded;

        public QrCodeView()
        {
            InitializeComponent();
            // TryHarder is set, and only QR_CODE is allowed, so other barcode types are not
            // reported.
            var opts = new ZXing.Mobile.MobileBarcodeScanningOptions()
            {
                AutoRotate = false,
                UseFrontCameraIfAvailable = false,
                TryHarder = true,
                PossibleFormats = new List<ZXing.BarcodeFormat>
                             {
                                 ZXing.BarcodeFormat.QR_CODE
                             }
            };

            ZxScanner.Options = opts;
            ZxScanner.OnScanResult += ZxScanner_OnScanResult;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ZxScanner.IsScanning = true;
        }


        protected override void OnDisappearing()
        {
            ZxScanner.IsScanning = false;
            base.OnDisappearing();
        }

        void ZxScanner_OnScanResult(ZXing.Result result)
        {
            // Analysis is switched off at the first result, so later frames cannot raise the event
            // or pop the page a second time.
            ZxScanner.IsAnalyzing = false;
            // Raising the event and popping the modal are both done on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                BarcodeReaded?.Invoke(this, result.Text);
                await Navigation.PopModalAsync();
            });
        }
        void Abortar_Clicked(object sender, EventArgs e)
        {
            // Closing through this path never raises BarcodeReaded, so a subscriber gets no text
            // on abort.
            ZxScanner.IsScanning = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
        }
    }
}
