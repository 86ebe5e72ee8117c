// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView. The camera is a device: what it sees is the image file
// named by the environment variable CALLERO_SCAN_IMAGE. When scanning starts, that image is decoded through
// ZXing.Net with the view's Options and, if a barcode is found while still scanning and analysing, OnScanResult
// is raised on the main thread. Unset (or no such file, or no barcode in it): nothing is read.
using System;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public const string VariavelImagem = "CALLERO_SCAN_IMAGE";

        public event Action<Result> OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsAnalyzing { get; set; } = true;

        bool isScanning;
        public bool IsScanning
        {
            get => isScanning;
            set
            {
                var iniciar = value && !isScanning;
                isScanning = value;
                if (iniciar)
                    Task.Run(Escanear);
            }
        }

        void Escanear()
        {
            var result = Decodificar(Environment.GetEnvironmentVariable(VariavelImagem), Options);
            if (result == null)
                return;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (IsScanning && IsAnalyzing)
                    OnScanResult?.Invoke(result);
            });
        }

        static Result Decodificar(string arquivo, MobileBarcodeScanningOptions options)
        {
            if (string.IsNullOrEmpty(arquivo) || !File.Exists(arquivo))
                return null;

            var imagem = ImageResult.FromMemory(File.ReadAllBytes(arquivo), ColorComponents.RedGreenBlue);
            var luminancia = new RGBLuminanceSource(imagem.Data, imagem.Width, imagem.Height, RGBLuminanceSource.BitmapFormat.RGB24);
            var leitor = new BarcodeReaderGeneric
            {
                AutoRotate = options?.AutoRotate ?? false,
                Options = new DecodingOptions
                {
                    TryHarder = options?.TryHarder ?? false,
                    PossibleFormats = options?.PossibleFormats != null && options.PossibleFormats.Count > 0 ? options.PossibleFormats : null
                }
            };
            return leitor.Decode(luminancia);
        }
    }
}
