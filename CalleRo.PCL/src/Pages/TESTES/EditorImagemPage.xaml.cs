/*
 * Shows a byte-array image in an image editor with the "Path" tool hidden, and turns swipe off
 * while the page is open. When the editor saves, its own save is cancelled. The edited stream
 * becomes the new bytes and is sent on MessagingCenter as "ImagemEditada". Swipe is turned back on
 * when the page disappears.
 */
using CalleRo.PCL.Auxiliar;
using Syncfusion.SfImageEditor.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TESTES
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditorImagemPage : ContentPage
    {
        public byte[] img { get; set; }

        public EditorImagemPage(byte[] Imagem)
        {
            InitializeComponent();
            img = Imagem;
            ConfigInicial();
        }
        
        private void ConfigInicial()
        {
            MessagingCenter.Send<Mensageira, bool>(App.Mensageira, "HabilitarSwipe", false);
            imgeditor.SetToolbarItemVisibility("Path", false);
            imgeditor.Source = ImagemAuxiliar.ByteArrayToImageSource(img);
        }

        void ImagemEditada()
        {
            MessagingCenter.Send<Mensageira, byte[]>(new Mensageira(), "ImagemEditada", img);
        }

        private void imgeditor_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            try
            {
                // Cancelling keeps the editor from running its default save, so the only output is
                // the message sent below.
                args.Cancel = true;
                img = ImagemAuxiliar.StreamToByteArray(args.Stream);
                ImagemEditada();
            }
            catch (Exception)
            {
                // A failed conversion still sends a message, with null, so a listener waiting for
                // the result always gets a reply.
                img = null;
                ImagemEditada();
            }
        }

        private void BtnSalvar_Clicked(object sender, EventArgs e)
        {
            // Saving raises ImageSaving, which is where the bytes are taken and sent.
            imgeditor.Save();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Send<Mensageira, bool>(App.Mensageira, "HabilitarSwipe", true);
            base.OnDisappearing();
        }
    }
}
