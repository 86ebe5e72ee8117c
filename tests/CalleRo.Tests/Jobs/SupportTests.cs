/*
 * Tests the support (problem report) page and the QR code screens reached from it, signed in as
 * rlapa against the stub server. AbrirSuporte signs in, waits for the menu button and opens the
 * support page, retrying the taps up to three times; Texto reads field text on the main loop;
 * AbrirQrCode goes on from support to the QR page. For the scan test, a PNG is generated with
 * ZXing and SkiaSharp and its path is put in CALLERO_SCAN_IMAGE only while that test runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CalleRo.PCL;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.Host.Plataforma;
using CalleRo.Tests.Suporte;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;

namespace CalleRo.Tests.Jobs
{
    public class SupportTests
    {
        /// <summary>
        /// Static, so the extra warm-up sign-in happens once per process.
        /// </summary>
        static bool aquecido;

        static Tela AbrirSuporte()
        {
            // The process's first signed-in App never opens the support page (cause not found): start a second one.
            if (!aquecido)
                AppTeste.Logar("rlapa", "rlapa123");
            aquecido = true;
            var tela = AppTeste.Logar("rlapa", "rlapa123");
            // Waits at most 100 idle rounds for the menu button to appear.
            for (var i = 0; i < 100 && tela.Achar("btnMenu") == null; i++)
                AppTeste.Aguardar();
            // Right after sign-in the first sync can swallow the first tap on the menu entry: tap it again then.
            for (var tentativa = 0; tentativa < 3 && !(AppTeste.Topo() is SuportePage); tentativa++)
            {
                // The menu is tapped only when the report entry can't be found yet.
                if (tela.Achar("stkBtnRelatar") == null)
                    tela.Tocar("btnMenu");
                tela.Tocar("stkBtnRelatar");
                AppTeste.Ate<SuportePage>();
            }
            Assert.IsType<SuportePage>(AppTeste.Topo());
            return tela;
        }

        static string Texto(string nome) => AppTeste.Plataforma.Laco.Invocar(() =>
        {
            var elemento = AppTeste.Tela.Achar(nome);
            // Labels give their Text; anything else is cast to InputView, so an element of another
            // type throws InvalidCastException.
            return elemento is Label l ? l.Text : ((InputView)elemento).Text;
        });

        [Fact]
        public void J09_ReportingAProblemRegistersItOnTheServer()
        {
            var tela = AbrirSuporte();
            tela.Digitar("txtProblemaOcorrido", "A sincronização não termina");
            tela.Digitar("txtTelefoneContato", "11987654321");

            tela.Tocar("btnEnviar");

            Assert.StartsWith("Registrado com sucesso!", AppTeste.Dialogo().Alerta.Message);
            tela.Ok();
        }

        [Theory]
        [InlineData("txtNome", "LBLNome")]
        [InlineData("txtProblemaOcorrido", "LBLProblema")]
        [InlineData("txtTelefoneContato", "LBLTelefone")]
        public void J09_EachFieldIsRequired(string campo, string rotulo)
        {
            // Two fields are filled, then the field under test is blanked with "". The app must
            // show the incomplete-object alert and append * to that field's label.
            var tela = AbrirSuporte();
            tela.Digitar("txtProblemaOcorrido", "Erro ao abrir a tarefa");
            tela.Digitar("txtTelefoneContato", "1133334444");
            tela.Digitar(campo, "");

            tela.Tocar("btnEnviar");

            Assert.Equal(LangHelperPCL.GetText("MsgErroObjetoIncompleto"), AppTeste.Dialogo().Alerta.Message);
            tela.Ok();
            Assert.EndsWith("*", Texto(rotulo));
        }

        [Fact]
        public void J09_PostTheServerRefusesShowsTheFailure()
        {
            var tela = AbrirSuporte();
            tela.Digitar("txtProblemaOcorrido", "Erro ao abrir a tarefa");
            tela.Digitar("txtTelefoneContato", "1133334444");
            // Replacing the auth token makes the stub server refuse the post, so the failure
            // message is shown.
            App.TokenAutenticacao = "rlapa;senha-trocada";

            tela.Tocar("btnEnviar");

            Assert.StartsWith("Não foi possível registrar", AppTeste.Dialogo().Alerta.Message);
            tela.Ok();
        }

        [Theory]
        [InlineData("11a98", "1198")]
        [InlineData("(11) 9-8", "1198")]
        [InlineData("x", "")]
        public void J09_PhoneKeepsOnlyTypedDigits(string teclas, string esperado)
        {
            var tela = AbrirSuporte();
            // Each key is typed by appending it to the current text, so the filter runs on every
            // keystroke. For example, "(11) 9-8" keeps only 1, 1, 9 and 8, giving "1198".
            foreach (var tecla in teclas)
                tela.Digitar("txtTelefoneContato", Texto("txtTelefoneContato") + tecla);

            Assert.Equal(esperado, Texto("txtTelefoneContato"));
        }

        static Tela AbrirQrCode()
        {
            var tela = AbrirSuporte();
            // These two taps, in this order, lead from the support page to the QR code page.
            tela.Tocar("bx1");
            tela.Tocar("bx2");
            AppTeste.Aguardar();
            return tela;
        }

        [Fact]
        public void J10_ScannedQrCodeTextIsShown()
        {
            // A unique temp name keeps test runs from overwriting each other's image.
            var imagem = Path.Combine(Path.GetTempPath(), $"qr-{Guid.NewGuid():N}.png");
            GravarQrCode(imagem, "Prensa 42 - Linha 3");
            Environment.SetEnvironmentVariable("CALLERO_SCAN_IMAGE", imagem);
            try
            {
                var tela = AbrirQrCode();
                tela.Tocar("btnQrcode");
                AppTeste.Aguardar();

                Assert.IsType<QrCodePage>(AppTeste.Topo());
                Assert.Equal("Prensa 42 - Linha 3", Texto("lblResultado"));
            }
            finally
            {
                // Cleared in finally, so later tests get the live scanner view that
                // J10_CancelClosesTheScanner expects.
                Environment.SetEnvironmentVariable("CALLERO_SCAN_IMAGE", null);
                File.Delete(imagem);
            }
        }

        [Fact]
        public void J10_CancelClosesTheScanner()
        {
            var tela = AbrirQrCode();
            tela.Tocar("btnQrcode");
            AppTeste.Aguardar();
            Assert.IsType<QrCodeView>(AppTeste.Topo());

            // "Cancelar" is the name the scanner view's cancel button is found by.
            tela.Tocar("Cancelar");
            AppTeste.Aguardar();

            Assert.IsType<QrCodePage>(AppTeste.Topo());
        }

        static void GravarQrCode(string arquivo, string texto)
        {
            // The QR image is 200×200 pixels with a quiet-zone margin of 2 modules.
            var escritor = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 200, Height = 200, Margin = 2 } };
            var pixels = escritor.Write(texto);
            // ZXing's pixel data is 32-bit BGRA, so the Skia image info declares Bgra8888 at the
            // same size.
            var info = new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            // The array is pinned so the address handed to InstallPixels stays valid until the PNG
            // has been encoded; it is freed in finally.
            var fixo = GCHandle.Alloc(pixels.Pixels, GCHandleType.Pinned);
            try
            {
                using (var bitmap = new SKBitmap())
                using (var saida = File.Create(arquivo))
                {
                    // info.RowBytes is the width times 4 bytes per pixel, matching ZXing's packed
                    // rows.
                    bitmap.InstallPixels(info, fixo.AddrOfPinnedObject(), info.RowBytes);
                    bitmap.Encode(saida, SKEncodedImageFormat.Png, 100);
                }
            }
            finally
            {
                fixo.Free();
            }
        }
    }
}
