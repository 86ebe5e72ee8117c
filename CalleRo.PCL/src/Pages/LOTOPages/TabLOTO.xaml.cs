/*
 * Shows the current LOTO record's hierarchy, machine description, machine asset and general photo,
 * all read from static state in LOTOSAuxiliar, so ConfigInicial must run after construction to
 * fill them. The photo comes from uploaded bytes if present, otherwise from a URL, with an
 * activity indicator shown while it loads. In edit mode, tapping the photo captures an image and
 * opens an editor page. The edited bytes come back through a MessagingCenter message, which sets
 * FotoGeral and pops the editor. MostrarPopUp toggles an animated syncing overlay.
 */
using System;
using System.Threading.Tasks;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CalleRo.PCL.Langs.LangHelperPCL;

namespace CalleRo.PCL.Pages.LOTOPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabLOTO : ContentPage
    {
        public string URLFotoGeral { get; set; }
        byte[] FotoGeral_;

        /// <summary>
        /// The setter stores null as well, but only a non-null value updates the image. The UI
        /// changes are posted to the main thread so the setter can be called from the messaging
        /// callback.
        /// </summary>
        public byte[] FotoGeral
        {
            get
            {
                return FotoGeral_;
            }
            set
            {
                FotoGeral_ = value;

                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ImgGeral.Source = ImagemAuxiliar.ByteArrayToImageSource(value);
                        gridImg.IsVisible = true;
                        ImgGeral.IsVisible = true;
                        ActivityImg.IsVisible = false;
                    });
                }
            }
        }

        bool ModoEdicao_;

        public bool ModoEdicao
        {
            get
            {
                return ModoEdicao_;
            }
            set
            {
                // Raises change notification so listeners of ModoEdicao see the new value.
                ModoEdicao_ = value;
                OnPropertyChanged(nameof(ModoEdicao));
            }
        }

        public TabLOTO()
        {
            InitializeComponent();
        }

        public void ConfigInicial()
        {
            lblHierarquia.Text = LOTOSAuxiliar.HierarquiaLotoAtual;
            lblNomeMaquina.Text = LOTOSAuxiliar.MaquinaAtual.Descricao;
            lblAtivoMaquina.Text = LOTOSAuxiliar.MaquinaAtual.Ativo;

            CarregarImagem();
        }

        async void CarregarImagem()
        {
            // Uploaded bytes take precedence over the URL. If there are neither bytes nor a URL,
            // the image grid and indicator are left unchanged.
            if (LOTOSAuxiliar.LOTOAtual.UploadFotoGeral != null)
            {
                gridImg.IsVisible = true;
                ActivityImg.IsVisible = true;

                // The byte array is decoded off the UI thread, and only the Source assignment is
                // posted back to the main thread.
                await Task.Run(() =>
                {
                    var imgsource = ImagemAuxiliar.ByteArrayToImageSource(LOTOSAuxiliar.LOTOAtual.UploadFotoGeral);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ImgGeral.Source = imgsource;
                        ActivityImg.IsVisible = false;
                    });
                });
            }
            else
            {
                if (!string.IsNullOrEmpty(LOTOSAuxiliar.LOTOAtual.URLFotoGeral))
                {
                    gridImg.IsVisible = true;
                    ActivityImg.IsVisible = true;

                    // On iOS the URL string is assigned directly as the image source. Other
                    // platforms download the bytes first and then convert them.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ImgGeral.Source = LOTOSAuxiliar.LOTOAtual.URLFotoGeral;
                        ActivityImg.IsVisible = false;
                    }
                    else
                    {
                        await Task.Run(async () =>
                        {
                            var imagem = await ImagemAuxiliar.BaixarImagem(LOTOSAuxiliar.LOTOAtual.URLFotoGeral);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ImgGeral.Source = ImagemAuxiliar.ByteArrayToImageSource(imagem);
                                ActivityImg.IsVisible = false;
                            });
                        });
                    }
                }
            }
        }

        async void ImgGeral_Tapped(object sender, EventArgs e)
        {
            if (!this.ModoEdicao) return;

            // Unsubscribing first keeps repeated taps from stacking handlers, which would
            // otherwise set the photo and pop navigation more than once per edit.
            MessagingCenter.Unsubscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada");

            MessagingCenter.Subscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada", (msg, img) =>
            {
                try
                {
                    FotoGeral = img;
                    Navigation.PopAsync();
                }
                catch (Exception) { }
            });

            byte[] imgarray = await ImagemAuxiliar.CapturarImagem(this);

            // A null capture ends the tap without opening the editor, and the subscription stays
            // in place.
            if (imgarray == null) return;

            await Navigation.PushAsync(new EditorImagemPage(imgarray));
        }

        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                (stackPopUpFrame.Children).Clear();

                // Strips every period from the localized syncing text before it is shown in the
                // popup.
                string textoPopUp = GetText("lblSyncing").Replace(".", "");

                CalleRoPopUpFrame popUp = new CalleRoPopUpFrame(textoPopUp, new string[] { "uploadcloud.png", "downloadcloud.png" }, true)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                popUp.AnimarPopUp();

                (stackPopUpFrame.Children).Add(popUp);

                stackPopUpFrame.IsVisible = true;
            }
            else
            {
                // Hiding also clears the children, so each call with true builds a fresh popup.
                stackPopUpFrame.IsVisible = false;
                (stackPopUpFrame.Children).Clear();
            }
        }
    }
}
