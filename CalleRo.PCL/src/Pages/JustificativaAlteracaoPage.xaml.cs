/*
 * Page where the user writes a change justification and can attach one photo, then hands the
 * result to whoever subscribed to its save event. The constructor chosen sets the mode, which
 * decides which keys go into the justification. TirarFoto fills the shared photo state (arquivo,
 * caminhoArquivo, imgFull.Source), imgDelete_Click clears it, and btnSalvar_Clicked reads it when
 * building JustificativaEventArgs. Save and cancel each raise their event before the page is
 * popped, so subscribers get the data while the page is still on the stack.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using CalleRo.PCL.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using static CalleRo.PCL.Pages.JustificativaAlteracaoPage;

namespace CalleRo.PCL.Pages
{
    public partial class JustificativaAlteracaoPage : ContentPage, IMessage
    {
        /// <summary>
        /// Bytes of the attached photo, or null when there is none; save copies it as is and names
        /// a file only when it is not null.
        /// </summary>
        public byte[] arquivo;
        /// <summary>
        /// Local path of the attached photo; the empty string means no photo, and it is reset
        /// together with arquivo.
        /// </summary>
        private string caminhoArquivo = "";
        /// <summary>
        /// Null in "WCM" mode, because only the LinhaGrid constructor assigns it.
        /// </summary>
        LinhaGrid linhaGrid;

        string Modalidade;
        int UnidadeOID;

        public JustificativaAlteracaoPage(LinhaGrid linhaGrid)
        {
            InitializeComponent();

            ConfigInicial();

            this.linhaGrid = linhaGrid;

            // Modalidade picks which keys btnSalvar_Clicked copies into the justification:
            // "SELSAVIO" uses the grid row, "WCM" uses UnidadeOID.
            Modalidade = "SELSAVIO";
        }

        /// <summary>
        /// Mode for a unit: only the unit OID is used as the key, and no grid row is kept.
        /// </summary>
        public JustificativaAlteracaoPage(int unidadeOID)
        {
            InitializeComponent();

            ConfigInicial();

            Modalidade = "WCM";
            UnidadeOID = unidadeOID;
        }

        /// <summary>
        /// Shared by both constructors and run after InitializeComponent; on iOS it keeps the page
        /// content inside the safe area.
        /// </summary>
        void ConfigInicial()
        {
            On<iOS>().SetUseSafeArea(true);
        }

        public event OnSalvar BotaoSalvarClicado;
        public event OnCancelar BotaoCancelarClicado;

        public delegate void OnSalvar(object sender, JustificativaEventArgs e);
        public delegate void OnCancelar(object sender, EventArgs e);

        void btnSalvar_Clicked(object sender, EventArgs e)
        {
            // Both null and empty text are rejected with an alert, and nothing is raised or
            // popped.
            if (string.IsNullOrEmpty(txtJustificativa.Text))
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"),
                    "Preencha a justificativa de alteração",
                    LangHelperPCL.GetText("BotaoAlerta"));
                return;
            }

            JustificativaEventArgs Justificativa = new JustificativaEventArgs();

            if (Modalidade == "SELSAVIO")
            {
                // linhaGrid is set only by the LinhaGrid constructor, which is why this branch
                // runs only for "SELSAVIO".
                Justificativa.Justificativa.Mapeamento = linhaGrid.OIDMapeamento.ToString();
                Justificativa.LinhaDoGrid = linhaGrid;
                Justificativa.Justificativa.Avaliacao = linhaGrid.OIDAvaliacao.ToString();
            }
            else if (Modalidade == "WCM")
            {
                // In this mode only Assessment is set; Mapeamento, Avaliacao and LinhaDoGrid stay
                // at their defaults.
                Justificativa.Justificativa.Assessment = UnidadeOID;
            }

            Justificativa.Justificativa.Descricao = txtJustificativa.Text;
            Justificativa.Justificativa.CaminhoArquivo = caminhoArquivo;
            Justificativa.Justificativa.Tipo = 0;
            // The local time is converted to UTC before it is stored.
            Justificativa.Justificativa.DataHorario = DateTime.Now.ToUniversalTime();
            Justificativa.Justificativa.StatusRegistro = StatusRegistro.NovoOuAtualizado;
            Justificativa.Justificativa.Usuario = App.UsuarioLogado.UserName;
            Justificativa.Justificativa.Arquivo = arquivo;
            if (Justificativa.Justificativa.Arquivo != null)
            {
                // The name is the first four characters of a new GUID plus ".jpg"; for a GUID
                // starting "a1b2c3d4" it gives "a1b2.jpg".
                Justificativa.Justificativa.NomeArquivo = System.Guid.NewGuid().ToString().Substring(0, 4) + ".jpg";
            }

            // Raised before the pop; with no subscriber, the justification is built and then
            // dropped.
            BotaoSalvarClicado?.Invoke(this, Justificativa);
            Navigation.PopAsync();
        }

        void btnCancelar_Clicked(object sender, EventArgs e)
        {
            // The original click args are passed through, and no justification data is sent.
            BotaoCancelarClicado?.Invoke(this, e);
            Navigation.PopAsync();
        }

        /// <summary>
        /// With no photo yet the tap opens capture, and once a photo exists it shows the full-size
        /// preview instead.
        /// </summary>
        void btnEvidencia_Clicked(object sender, EventArgs e)
        {
            if (imgFull.Source == null)
            {
                TirarFoto(new object(), new EventArgs());
            }
            else
            {
                absFull.IsVisible = true;
            }
        }

        void imgClose_Click(object sender, EventArgs e)
        {
            absFull.IsVisible = false;
        }

        /// <summary>
        /// Resets every part of the photo state, so a later save sends no file and no file name.
        /// </summary>
        void imgDelete_Click(object sender, EventArgs e)
        {
            imgEvidencia.Source = "camera.png";
            absFull.IsVisible = false;
            arquivo = null;
            imgFull.Source = null;
            caminhoArquivo = "";
        }

        async void TirarFoto(object sender, EventArgs e)
        {
            string textoCancelar = LangHelperPCL.GetText("lblCancelar");
            string textoCamera = LangHelperPCL.GetText("lblCamera");
            string textoGaleria = LangHelperPCL.GetText("lblGaleria");

            // The sheet returns null when dismissed without a choice, which is handled like
            // Cancel.
            string action = await this.DisplayActionSheet(LangHelperPCL.GetText("lblModoCapturaImagem"), textoCancelar, null,
                textoCamera, textoGaleria);

            if (action == null || action == textoCancelar)
                return;

            if (action == textoCamera)
            {
                try
                {
                    await CrossMedia.Current.Initialize();

                    // Both checks must pass: a device camera has to exist and taking photos has to
                    // be supported.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await this.DisplayAlert("No Camera", ":( No camera available.", LangHelperPCL.GetText("BotaoAlerta"));
                        return;
                    }

                    MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Name = System.Guid.NewGuid().ToString().Substring(0, 4),

                    });

                    // A null file means the user left the camera without a photo, so the earlier
                    // photo state is kept.
                    if (file == null)
                        return;

                    caminhoArquivo = file.Path;

                    arquivo = DependencyService.Get<CalleRo.PCL.Dependency.IFotosDisco>().GetBytesFromImage(caminhoArquivo);
                    // The stream is requested lazily, when the image loads, so it is built from the
                    // bytes already read rather than from the media file disposed below.
                    byte[] foto = arquivo;
                    imgFull.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(foto));

                    imgEvidencia.Source = "eye.png";
                    file.Dispose();
                }
                catch (Exception ex)
                {
                    await this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            }
            else
            {
                try
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Gallery Error.", LangHelperPCL.GetText("BotaoAlerta"));
                        return;
                    }

                    // Gallery picks are shrunk to the small size and compressed at quality 70
                    // before they are read.
                    MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        CompressionQuality = 70,
                        PhotoSize = PhotoSize.Small,
                    });

                    if (file == null)
                        return;

                    caminhoArquivo = file.Path;

                    arquivo = DependencyService.Get<CalleRo.PCL.Dependency.IFotosDisco>().GetBytesFromImage(caminhoArquivo);
                    // The lambda captures this local, not the field, so clearing arquivo later
                    // leaves the preview stream with the bytes it was built from.
                    byte[] foto = arquivo;
                    imgFull.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(foto));
                    imgEvidencia.Source = "eye.png";
                    file.Dispose();
                }
                catch (Exception ex)
                {
                    // Any failure while picking or reading is shown as an alert, and the photo
                    // state stays as it was before the failure.
                    await this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            }
        }

        async void CalleRoToolbar_VoltarClicked(object sender, System.EventArgs e)
        {
            loadingGrid.IsVisible = true;

            // The short delay lets the loading overlay appear before the page is popped.
            await Task.Delay(200);

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Returns true so the system never handles back itself; an open preview is closed first,
        /// and otherwise the toolbar's back path runs with its loading overlay.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (absFull.IsVisible)
            {
                absFull.IsVisible = false;
            }
            else
            {
                CalleRoToolbar_VoltarClicked(this, new EventArgs());
            }

            return true;
        }
    }
}
