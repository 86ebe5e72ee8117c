/*
 * Builds one hazard mapping from a form with a task picker, a hazard picker and up to three
 * evidence photos. The constructor subscribes to the "ImagemEditada" message, creates an empty
 * MapeamentoPerigo and loads both lists off the main thread. Tapping an empty photo frame asks for
 * camera or gallery and opens the image editor. The edited bytes return through the message, and
 * IdImgSendoEditada decides which slot receives them. Saving copies the selected task and hazard
 * into the mapping and broadcasts it as "MapeamentoPerigoADD", and LimparTela resets the form for
 * the next entry.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.Langs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TESTES
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PerigoPage
    {
        public MapeamentoPerigo MapPerigo { get; set; }
 
        /// <summary>
        /// Photo slot (1 to 3) waiting for an edited image. It is set just before the editor is
        /// pushed and reset to 0 in ImgEditada, and with 0 an incoming image is not stored
        /// anywhere.
        /// </summary>
        private int IdImgSendoEditada;

        private ObservableCollection<global::Unidade> Tarefas_;
        public ObservableCollection<global::Unidade> Tarefas {
            get { return Tarefas_; }
            set {
                Tarefas_ = value;

                // The loading indicator is hidden and the picker enabled only when the list has
                // items, so the empty collection assigned in ConfigInicial leaves the indicator
                // showing.
                if (Tarefas_.Count > 0) {
                    actTarefa.IsVisible = false;
                    pcTarefas.IsEnabled = true;
                }

                OnPropertyChanged(nameof(Tarefas));
            }
        }

        private ObservableCollection<CalleRo.Domain.Entidades.Perigo> Perigos_;
        public ObservableCollection<CalleRo.Domain.Entidades.Perigo> Perigos {
            get { return Perigos_; }
            set {
                Perigos_ = value;

                // Unlike Tarefas, this hides the indicator and enables the picker even when the
                // list is empty.
                actPerigo.IsVisible = false;
                pcPerigos.IsEnabled = true;

                OnPropertyChanged(nameof(Perigos));
            }
        }

        public PerigoPage()
		{
            InitializeComponent ();
            ConfigInicial();
        }

        async void ConfigInicial() {
            // Removes any handler already registered under the shared App.Mensageira subscriber,
            // so building another PerigoPage leaves a single "ImagemEditada" handler and each edit
            // is applied once.
            MessagingCenter.Unsubscribe<Mensageira, byte[]>(CalleRo.PCL.App.Mensageira, "ImagemEditada");
            MessagingCenter.Subscribe<Mensageira, byte[]>(CalleRo.PCL.App.Mensageira, "ImagemEditada", (sender, img) => {
                ImgEditada(img);
                // Closes the editor page pushed by ImagemClicked and returns to this form.
                Navigation.PopAsync();
            });

            MapPerigo = new MapeamentoPerigo();

            Perigos = new ObservableCollection<Domain.Entidades.Perigo>();
            Tarefas = new ObservableCollection<global::Unidade>();

            await CarregarTarefasPerigos();
        }

        async Task<byte[]> CapturarImagem() {
            string lblCancelar = LangHelperPCL.GetText("lblCancelar");
            string[] opcoes = new string[] { LangHelperPCL.GetText("lblCamera"), LangHelperPCL.GetText("lblGaleria") };

            string selecionado = await DisplayActionSheet(LangHelperPCL.GetText("lblModoCapturaImagem"), lblCancelar, null, opcoes);

            // DisplayActionSheet gives null when the sheet is dismissed without a choice.
            if (selecionado == null || selecionado == lblCancelar)
                return null;

            // opcoes[0] is the camera label, and any other answer means gallery. Item2 is a status
            // string, and only "ok" yields the bytes.
            var resultado = selecionado == opcoes[0] ? await ImagemAuxiliar.CapturarImagem_Camera() : await ImagemAuxiliar.CapturarImagem_Galeria();
            if (resultado.Item2 == "ok")
                return resultado.Item1;
            else
                return null;
        }

        async void ImagemClicked(object sender, EventArgs e) {
            var idImagem = (sender as Frame).ClassId;

            switch (idImagem) {
                case "1":
                    // A capture starts only when the frame is empty, so tapping a frame that
                    // already shows a photo does nothing.
                    if (img1.Source == null) {
                        var img = await CapturarImagem();
                        if (img == null)
                            return;

                        // The slot is set only after a capture succeeds, so cancelling leaves it
                        // at 0.
                        IdImgSendoEditada = 1;
                        await Navigation.PushAsync(new EditorImagemPage(img));
                    }
                    break;
                case "2":
                    if (img2.Source == null) {
                        var img = await CapturarImagem();
                        if (img == null)
                            return;

                        IdImgSendoEditada = 2;
                        await Navigation.PushAsync(new EditorImagemPage(img));
                    }
                    break;
                case "3":
                    if (img3.Source == null) {
                        var img = await CapturarImagem();
                        if (img != null) {
                            IdImgSendoEditada = 3;
                            await Navigation.PushAsync(new EditorImagemPage(img));
                        }
                    }
                    break;

            }
        }

        void ImgEditada(byte[] img) {
            try {
                if (IdImgSendoEditada == 1) {
                    MapPerigo.Evidencia1 = img;
                    img1.Source = ImagemAuxiliar.ByteArrayToImageSource(MapPerigo.Evidencia1);

                    imgcamera1.IsVisible = false;
                    img1.IsVisible = true;
                }
                else if (IdImgSendoEditada == 2) {
                    MapPerigo.Evidencia2 = img;
                    img2.Source = ImagemAuxiliar.ByteArrayToImageSource(MapPerigo.Evidencia2);

                    imgcamera2.IsVisible = false;
                    img2.IsVisible = true;
                }
                else if (IdImgSendoEditada == 3) {
                    MapPerigo.Evidencia3 = img;
                    img3.Source = ImagemAuxiliar.ByteArrayToImageSource(MapPerigo.Evidencia3);

                    imgcamera3.IsVisible = false;
                    img3.IsVisible = true;
                }
            }
            catch (Exception) { }

            // Runs even when storing or converting throws, so no later message is routed to a
            // stale slot.
            IdImgSendoEditada = 0;
        }

        void btnSalvar_Clicked(object sender, EventArgs e) {
            // Nothing is sent without a task. The hazard picker may still be unselected, in which
            // case Perigo becomes null.
            if (pcTarefas.SelectedItem == null)
                return;
            // The task is reloaded by OID because the picker holds items from the
            // description-and-id query.
            MapPerigo.Tarefa = UnidadeRepository.GetUnidadeByOID((pcTarefas.SelectedItem as global::Unidade).OID);
            MapPerigo.Perigo = (pcPerigos.SelectedItem as CalleRo.Domain.Entidades.Perigo);
            // The MapPerigo instance itself is sent, so later edits on this page would reach the
            // receiver's object until LimparTela replaces it.
            MessagingCenter.Send<Mensageira, MapeamentoPerigo>(new Mensageira(), "MapeamentoPerigoADD", MapPerigo);
        }

        /// <summary>
        /// Queries run on a worker thread, and the setters, which change controls and raise
        /// OnPropertyChanged, are queued to the main thread afterwards.
        /// </summary>
        async Task CarregarTarefasPerigos() {
            ObservableCollection<global::Unidade> tarefas = null;
            ObservableCollection<CalleRo.Domain.Entidades.Perigo> perigos = null;
            // Results go into locals so the worker thread never touches the bound properties or
            // the controls.
            await Task.Run(() => {
                //Tarefas
                tarefas = new ObservableCollection<global::Unidade>(UnidadeRepository.Retornar_DescricaoEID_Tarefas());

                //Perigos - que contem imagem
                perigos = new ObservableCollection<CalleRo.Domain.Entidades.Perigo>(PerigosWCMRepository.Get().Where(x => x.URLImagem != "").ToList());
            });
            Device.BeginInvokeOnMainThread(() => {
                Tarefas = tarefas;
                Perigos = perigos;
            });
        }

        public void LimparTela() {
            // A fresh mapping keeps the one already broadcast from being changed by the next
            // entry.
            MapPerigo = new MapeamentoPerigo();
            img1.Source = null;
            img2.Source = null;
            img3.Source = null;

            img1.IsVisible = false;
            img2.IsVisible = false;
            img3.IsVisible = false;

            imgcamera1.IsVisible = true;
            imgcamera2.IsVisible = true;
            imgcamera3.IsVisible = true;

            // An index of -1 clears the picker selection, so the next save needs a new task
            // choice.
            pcTarefas.SelectedIndex = -1;
            pcPerigos.SelectedIndex = -1;
        }
    }
}
