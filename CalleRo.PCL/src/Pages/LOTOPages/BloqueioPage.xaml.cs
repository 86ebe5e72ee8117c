/*
 * Shows a form to create or edit one lock (BloqueioLOTO) of the current LOTO, which is held in
 * LOTOSAuxiliar.LOTOAtual. Each constructor builds a working copy in BloqueioAtual. ConfigInicial
 * then splits that copy's places and methods into lists, fills the energy picker, applies the
 * energy colours and builds the identification label from where the lock sits among the locks
 * passed in. Photos and option choices are collected on pushed pages, which answer through
 * MessagingCenter messages on App.Mensageira that this page subscribes to on appearing or just
 * before pushing. Leaving by the back button or Voltar runs Salvar, which either pops without
 * saving or broadcasts the finished lock as "BloqueiosEditados".
 */
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.LOTOPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloqueioPage : ContentPage
    {

        /// <summary>
        /// New-lock constructor. The lock gets a fresh MobileID and is tied to the current LOTO by
        /// both OID and MobileID, so it can be matched before it has a server OID.
        /// </summary>
        public BloqueioPage(List<BloqueioLOTO> bloqueiosAtuaisDaLista)
        {
            try
            {
                this.InitializeComponent();

                // The caller's list is copied so ReordenarIndetificacoes can append the current
                // lock without changing the caller's list. The lock objects themselves are still
                // shared.
                ListaBloqueiosOriginais = new List<BloqueioLOTO>();
                ListaBloqueiosOriginais.AddRange(bloqueiosAtuaisDaLista);

                var Bloqueio = new BloqueioLOTO
                {
                    MobileID = Guid.NewGuid().ToString(),
                    LOTO = LOTOSAuxiliar.LOTOAtual.OID,
                    MobileIDLOTO = LOTOSAuxiliar.LOTOAtual.MobileID,
                    StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado,
                    SYNC_DATE = DateTime.UtcNow
                };

                // BloqueioAtual must be set before ConfigInicial, because the LocaisBloqueio and
                // MetodosBloqueio setters it triggers write into BloqueioAtual.
                this.BloqueioAtual = Bloqueio;

                ConfigInicial();

            }
            catch (Exception ex)
            {
                // The alert is not awaited because a constructor cannot await.
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
       
        }

        /// <summary>
        /// Edit constructor. It works on a field-by-field copy of the given lock, so changes reach
        /// the caller only through the message Salvar sends. The copy is marked new-or-updated,
        /// gets a fresh SYNC_DATE and has its GCRecord cleared to null.
        /// </summary>
        public BloqueioPage(BloqueioLOTO Bloqueio, List<BloqueioLOTO> bloqueiosAtuaisDaLista)
        {
            try
            {
                this.InitializeComponent();

                ListaBloqueiosOriginais = new List<BloqueioLOTO>();
                ListaBloqueiosOriginais.AddRange(bloqueiosAtuaisDaLista);

                if (EventRetornar != null)
                {
                    EventRetornar();
                }

                this.BloqueioAtual = new BloqueioLOTO
                {
                    OID = Bloqueio.OID,
                    Locais = Bloqueio.Locais,
                    Metodos = Bloqueio.Metodos,
                    Energia = Bloqueio.Energia,
                    EnergiaCorFundo = Bloqueio.EnergiaCorFundo,
                    EnergiaCorTexto = Bloqueio.EnergiaCorTexto,
                    EnergiaDescricao = Bloqueio.EnergiaDescricao,
                    MobileID = Bloqueio.MobileID,
                    MobileIDLOTO = Bloqueio.MobileIDLOTO,
                    Identificacao = Bloqueio.Identificacao,
                    LOTO = Bloqueio.LOTO,
                    URLImagem1 = Bloqueio.URLImagem1,
                    URLImagem2 = Bloqueio.URLImagem2,
                    Sequencia = Bloqueio.Sequencia,
                    SYNC_DATE = DateTime.UtcNow,
                    StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado,
                    UploadImagem1 = Bloqueio.UploadImagem1,
                    UploadImagem2 = Bloqueio.UploadImagem2,
                    GCRecord = null

                };

                this.Editando = true;

                // CarregarImagem is async void, so it runs up to its first download and finishes
                // after the constructor has returned.
                CarregarImagem();

                ConfigInicial();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }



        //DELEGATES
        public delegate void DelegateRetornar();
        public event DelegateRetornar EventRetornar;
        //DELEGATES

        #region PROPERTIES
        public bool Editando { get; set; }
        public BloqueioLOTO BloqueioAtual { get; set; }
        /// <summary>
        /// Assigning a whole list through LocaisBloqueio also rewrites BloqueioAtual.Locais as one
        /// joined string. Changing the list in place (AddRange, Remove) does not, which is why
        /// Salvar joins it again.
        /// </summary>
        List<string> LocaisBloqueio_;
        public List<string> LocaisBloqueio
        {
            get
            {
                return LocaisBloqueio_;
            }
            set
            {
                this.LocaisBloqueio_ = value;

                this.BloqueioAtual.Locais = LOTOSAuxiliar.ConcatenarOpcoesLOTO(value);

                OnPropertyChanged("LocaisBloqueio");
            }
        }

        /// <summary>
        /// Same pairing as LocaisBloqueio, kept in BloqueioAtual.Metodos.
        /// </summary>
        List<string> MetodosBloqueio_;
        public List<string> MetodosBloqueio
        {
            get
            {
                return MetodosBloqueio_;
            }
            set
            {
                this.MetodosBloqueio_ = value;

                this.BloqueioAtual.Metodos = LOTOSAuxiliar.ConcatenarOpcoesLOTO(value);

                OnPropertyChanged("MetodosBloqueio");
            }
        }

        /// <summary>
        /// Holds the picker's items: only energies whose GCRecord is empty, loaded by
        /// ConfigInicial.
        /// </summary>
        public List<EnergiaLOTO> TodasEnergias { get; set; }

        bool _ModoEdicao;
        /// <summary>
        /// When false, the photo taps do nothing and Salvar leaves without sending. ConfigInicial
        /// sets it to false once the current LOTO has Impresso == 1.
        /// </summary>
        public bool ModoEdicao
        {
            get { return _ModoEdicao; }
            set
            {
                _ModoEdicao = value;
                OnPropertyChanged("ModoEdicao");
            }
        }

        /// <summary>
        /// Tells the ImagemEditada handler which photo slot to fill. The tap handlers set it to 1
        /// or 2, and the handler treats any value other than 1 as slot 2.
        /// </summary>
        int ImgSendoEditada;

        byte[] Imagem1_;
        /// <summary>
        /// A non-null array is shown in imgBloqueio1 and makes it visible. Setting null stores null
        /// but leaves the control showing whatever it had.
        /// </summary>
        public byte[] Imagem1
        {
            get
            {
                return Imagem1_;
            }
            set
            {
                Imagem1_ = value;
                if (value != null)
                {
                    imgBloqueio1.Source = ImagemAuxiliar.ByteArrayToImageSource(value);
                    imgBloqueio1.IsVisible = true;
                }

            }
        }

        byte[] Imagem2_;
        /// <summary>
        /// Same behaviour as Imagem1, for imgBloqueio2.
        /// </summary>
        public byte[] Imagem2
        {
            get
            {
                return Imagem2_;
            }
            set
            {
                Imagem2_ = value;
                if (value != null)
                {
                    imgBloqueio2.Source = ImagemAuxiliar.ByteArrayToImageSource(value);
                    imgBloqueio2.IsVisible = true;
                }

            }
        }

        /// <summary>
        /// The page's own copy of the sibling locks. ReordenarIndetificacoes may append
        /// BloqueioAtual to it.
        /// </summary>
        public List<BloqueioLOTO> ListaBloqueiosOriginais { get; set; }

        #endregion

        /// <summary>
        /// Energy OIDs of the counted locks that come before the current one in
        /// ListaBloqueiosOriginais. It is rebuilt on each ReordenarIndetificacoes call.
        /// </summary>
        public List<int> Sequencia { get; set; }

        /// <summary>
        /// Builds the identification as the energy's first letter plus a running number among locks
        /// of the same energy. Example: the list holds A(energy 3), B(energy 5), C(energy 3), then
        /// the current lock with energy 3 and description "Pneumatic". Sequencia collects 3, 5, 3.
        /// Two of those are 3, so seq is 3 and the label becomes "P3".
        /// </summary>
        void ReordenarIndetificacoes()
        {
            // With no energy chosen (0) there is no letter to build from, so the label is left
            // unchanged.
            if (BloqueioAtual.Energia == 0)
            {
                return;
            }
            try
            {
                // The current lock is matched by a positive OID or a non-empty MobileID. A new
                // lock not yet in the list is appended at the end, so it is numbered after every
                // other lock.
                if (ListaBloqueiosOriginais.Where(x => (x.OID > 0 && x.OID == BloqueioAtual.OID) || (!string.IsNullOrEmpty(x.MobileID) && x.MobileID == BloqueioAtual.MobileID)).FirstOrDefault() == null)
                {
                    ListaBloqueiosOriginais.Add(BloqueioAtual);
                }

                var Energias = LOTOSAuxiliar.TodasEnergiasLOTO;

                Sequencia = new List<int>();

                foreach (var item in ListaBloqueiosOriginais)
                {

                    // Locks whose GCRecord is "0" are neither counted nor matched.
                    if (!string.IsNullOrEmpty(item.GCRecord) && item.GCRecord == "0")
                    {
                        continue;
                    }

                    if ((item.OID > 0 && item.OID == BloqueioAtual.OID) || (!string.IsNullOrEmpty(item.MobileID) && item.MobileID == BloqueioAtual.MobileID))
                    {

                        // The number of earlier locks with the same energy, plus one.
                        var seq = Sequencia.Where(x => x == BloqueioAtual.Energia).ToList().Count() + 1;

                        // Takes the first letter from the lock's own description. If that is
                        // empty, it falls back to the energy list in LOTOSAuxiliar, and if the
                        // energy is not found there the label is just the number.
                        string nome = string.IsNullOrEmpty(BloqueioAtual.EnergiaDescricao) ? "" : BloqueioAtual.EnergiaDescricao[0].ToString();

                        if (nome == "")
                        {
                            var energia = Energias.Where(x => x.OID == BloqueioAtual.Energia).FirstOrDefault();
                            nome = energia == null ? "" : energia.Descricao[0].ToString();
                        }

                        BloqueioAtual.Identificacao = nome + seq.ToString();
                        lblIdentificao.Text = BloqueioAtual.Identificacao;
                        // Counting stops at the current lock, so only locks placed before it
                        // affect its number.
                        break;
                    }
                    else
                    {
                        var energia = item.Energia;
                        Sequencia.Add(energia);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// For each slot, pending upload bytes take priority over the URL. With only a URL, the
        /// control is made visible first and filled when BaixarImagem returns. Only the controls
        /// are set, not Imagem1 or Imagem2, so CheckarSeEstaVazio does not count these images.
        /// </summary>
        async void CarregarImagem()
        {
            try
            {
                byte[] bytes;

                if (!string.IsNullOrEmpty(BloqueioAtual.URLImagem1) || BloqueioAtual.UploadImagem1 != null)
                {

                    if (BloqueioAtual.UploadImagem1 != null)
                    {
                        imgBloqueio1.IsVisible = true;
                        imgBloqueio1.Source = ImagemAuxiliar.ByteArrayToImageSource(BloqueioAtual.UploadImagem1);
                    }
                    else
                    {
                        imgBloqueio1.IsVisible = true;

                        bytes = await ImagemAuxiliar.BaixarImagem(BloqueioAtual.URLImagem1);

                        imgBloqueio1.Source = ImagemAuxiliar.ByteArrayToImageSource(bytes);
                    }
                }

                if (!string.IsNullOrEmpty(BloqueioAtual.URLImagem2) || BloqueioAtual.UploadImagem2 != null)
                {

                    if (BloqueioAtual.UploadImagem2 != null)
                    {
                        imgBloqueio2.IsVisible = true;
                        imgBloqueio2.Source = ImagemAuxiliar.ByteArrayToImageSource(BloqueioAtual.UploadImagem2);
                    }
                    else
                    {
                        imgBloqueio2.IsVisible = true;

                        bytes = await ImagemAuxiliar.BaixarImagem(BloqueioAtual.URLImagem2);

                        imgBloqueio2.Source = ImagemAuxiliar.ByteArrayToImageSource(bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Runs once per constructor, after BloqueioAtual exists. The order is: lists, energies,
        /// picker selection, colours, identification, edit mode.
        /// </summary>
        void ConfigInicial()
        {
            try
            {
                LocaisBloqueio = LOTOSAuxiliar.SplitOpcoesLOTO(BloqueioAtual.Locais);
                MetodosBloqueio = LOTOSAuxiliar.SplitOpcoesLOTO(BloqueioAtual.Metodos);

                // Only live energies (empty GCRecord) are offered in the picker.
                TodasEnergias = LOTOEnergiaRepository.GetAll().Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();

                this.pkEnergia.ItemsSource = TodasEnergias;

                // No energy is selected when BloqueioAtual.Energia matches no entry, for example a
                // new lock or an energy filtered out by GCRecord.
                var energia = TodasEnergias.Where(x => x.OID == BloqueioAtual.Energia).FirstOrDefault();

                this.pkEnergia.SelectedItem = energia;

                // EnergiaAlterada runs before ReordenarIndetificacoes so that BloqueioAtual's
                // energy fields, including the EnergiaDescricao used for the letter, come from the
                // selected energy.
                EnergiaAlterada();

                ReordenarIndetificacoes();

                this.ModoEdicao = !(LOTOSAuxiliar.LOTOAtual.Impresso == 1);

            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Captures a photo for slot 1 and opens it in the image editor. The edited result comes
        /// back through the ImagemEditada subscription made in OnAppearing.
        /// </summary>
        async void img1_Tapped(object sender, EventArgs e)
        {

            try
            {
                if (!this.ModoEdicao)
                {
                    return;
                }

                // A null result means nothing was captured, and the slot is left unchanged.
                var bytesImg = await ImagemAuxiliar.CapturarImagem(this);

                if (bytesImg == null)
                {
                    return;
                }

                // Set before the push so the ImagemEditada handler knows which slot to fill.
                ImgSendoEditada = 1;

                await Navigation.PushAsync(new TESTES.EditorImagemPage(bytesImg));
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Same flow as img1_Tapped, for slot 2.
        /// </summary>
        async void img2_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!this.ModoEdicao)
                {
                    return;
                }

                var bytesImg = await ImagemAuxiliar.CapturarImagem(this);

                if (bytesImg == null)
                {
                    return;
                }

                ImgSendoEditada = 2;

                await Navigation.PushAsync(new TESTES.EditorImagemPage(bytesImg));
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Decides how to leave the page. An empty form just pops. A form with no energy asks
        /// first. In read-only mode it pops without saving. Otherwise it refreshes BloqueioAtual
        /// and broadcasts it.
        /// </summary>
        async void Salvar()
        {
            if (CheckarSeEstaVazio())
            {
                // Nothing was entered, so the page is left without sending anything.
                await Navigation.PopAsync();
                return;
            }

            if (this.pkEnergia.SelectedItem == null)
            {
                // Answering yes leaves and discards the entries. Answering no stays on the page so
                // an energy can be picked.
                bool sim = await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"),
                    LangHelperPCL.GetText("LBLEnergiaObrigatoria"), LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta"));

                if (sim)
                {
                    await Navigation.PopAsync();
                    return;
                }
                return;
            }

            if (!ModoEdicao)
            {
                await Navigation.PopAsync();
                return;
            }

            try
            {

                this.BloqueioAtual.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                this.BloqueioAtual.SYNC_DATE = DateTime.UtcNow;
                // Keeps an existing MobileID so the receiver can match the lock it already holds,
                // and generates one only if it is missing.
                this.BloqueioAtual.MobileID = string.IsNullOrEmpty(this.BloqueioAtual.MobileID) ? Guid.NewGuid().ToString() : this.BloqueioAtual.MobileID;
                // The lists are joined again because in-place changes made by the add and remove
                // handlers bypass the property setters.
                this.BloqueioAtual.Metodos = LOTOSAuxiliar.ConcatenarOpcoesLOTO(MetodosBloqueio);
                this.BloqueioAtual.Locais = LOTOSAuxiliar.ConcatenarOpcoesLOTO(LocaisBloqueio);

                // Upload bytes are replaced only when a photo was edited on this page; otherwise
                // the UploadImagem values copied from the original lock stay.
                if (Imagem1 != null)
                {
                    this.BloqueioAtual.UploadImagem1 = Imagem1;
                }

                if (Imagem2 != null)
                {
                    this.BloqueioAtual.UploadImagem2 = Imagem2;
                }

                // Sends the working copy. Salvar itself does not pop the page after sending.
                MessagingCenter.Send(App.Mensageira, "BloqueiosEditados", this.BloqueioAtual);

            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        /// <summary>
        /// The form counts as empty only when neither photo was edited here and no energy is
        /// selected. Places, methods and images loaded from URLs are not considered.
        /// </summary>
        bool CheckarSeEstaVazio()
        {
            bool vazio = true;

            if (Imagem1 != null)
            {
                vazio = false;
            }

            if (Imagem2 != null)
            {
                vazio = false;
            }

            if (pkEnergia.SelectedItem != null)
            {
                vazio = false;
            }

            return vazio;
        }

        /// <summary>
        /// OnAppearing runs again each time a pushed page is popped. Unsubscribing first keeps
        /// exactly one ImagemEditada handler.
        /// </summary>
        protected override void OnAppearing()
        {
            MessagingCenter.Unsubscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada");

            MessagingCenter.Subscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada", (sender, img) =>
            {

                try
                {
                    if (ImgSendoEditada == 1)
                    {
                        Imagem1 = img;
                        this.BloqueioAtual.UploadImagem1 = img;
                    }
                    else
                    {
                        Imagem2 = img;
                        this.BloqueioAtual.UploadImagem2 = img;
                    }
                    // Pops the top page, which is the image editor pushed by the tap handler.
                    Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }

            });

            base.OnAppearing();
        }

        /// <summary>
        /// Returning true cancels the default back navigation, leaving Salvar to decide whether and
        /// how the page is popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Salvar();
            return true;
        }

        /// <summary>
        /// Opens the place-options page for the selected energy and appends whatever it returns to
        /// LocaisBloqueio. Nothing happens until an energy is chosen.
        /// </summary>
        async void btnLocalBloqueio_Clicado(object sender, EventArgs e)
        {
            if (this.pkEnergia.SelectedItem == null)
            {
                return;
            }

            try
            {
                LoadingGrid.IsVisible = true;

                // Yields for 200 ms so the loading overlay can be drawn before the options page is
                // pushed.
                await Task.Delay(200);

                // Both option buttons listen for the same "OpcoesSelecionadas" message, so
                // re-subscribing here sends the next answer to places rather than methods.
                MessagingCenter.Unsubscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas");

                MessagingCenter.Subscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas", (msg, opcoes) =>
                {
                    try
                    {
                        // Options are appended as-is, so an option chosen twice appears twice.
                        LocaisBloqueio.AddRange(opcoes);
                        // ItemsSource is cleared and set again because a List<string> raises no
                        // change notifications for the ListView.
                        lvLocaisBloqueio.ItemsSource = null;
                        lvLocaisBloqueio.ItemsSource = LocaisBloqueio;
                        Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                        LoadingGrid.IsVisible = false;
                    }
                });

                await Navigation.PushAsync(new LotoOpcoesPage(Domain.Enums.TipoOpcaoLOTO.LocalBloqueio, this.BloqueioAtual.Energia));

                // Runs once the push has completed, not when the options page returns.
                LoadingGrid.IsVisible = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));

                LoadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Same flow as btnLocalBloqueio_Clicado, but the returned options go to MetodosBloqueio.
        /// </summary>
        async void btnMetodoBloqueio_Clicado(object sender, EventArgs e)
        {
            if (this.pkEnergia.SelectedItem == null)
            {
                return;
            }
            try
            {
                LoadingGrid.IsVisible = true;

                await Task.Delay(200);

                MessagingCenter.Unsubscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas");

                MessagingCenter.Subscribe<Mensageira, List<string>>(App.Mensageira, "OpcoesSelecionadas", (msg, opcoes) =>
                {

                    try
                    {
                        MetodosBloqueio.AddRange(opcoes);
                        lvMetodosBloqueio.ItemsSource = null;
                        lvMetodosBloqueio.ItemsSource = MetodosBloqueio;
                        Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                        LoadingGrid.IsVisible = false;
                    }

                });

                await Navigation.PushAsync(new LotoOpcoesPage(Domain.Enums.TipoOpcaoLOTO.MetodoBloqueio, this.BloqueioAtual.Energia));

                LoadingGrid.IsVisible = false;

            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));

                LoadingGrid.IsVisible = false;
            }

        }

        /// <summary>
        /// The tapped button's ClassId is taken as the text of the entry to remove. List.Remove
        /// drops only the first equal entry, so duplicates are removed one tap at a time.
        /// </summary>
        void RemoverLocal_Clicked(object sender, EventArgs e)
        {
            try
            {
                string removido = (sender as SfButton).ClassId;

                LocaisBloqueio.Remove(removido);

                lvLocaisBloqueio.ItemsSource = null;

                lvLocaisBloqueio.ItemsSource = LocaisBloqueio;
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Same removal as RemoverLocal_Clicked, applied to MetodosBloqueio.
        /// </summary>
        void RemoverMetodo_Clicked(object sender, EventArgs e)
        {
            try
            {
                string removido = (sender as SfButton).ClassId;
                MetodosBloqueio.Remove(removido);

                lvMetodosBloqueio.ItemsSource = null;

                lvMetodosBloqueio.ItemsSource = MetodosBloqueio;
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Copies the selected energy's OID, description and colours into BloqueioAtual and paints
        /// the identification label and both box views. The colours are parsed with Color.FromHex
        /// from the energy's CorTexto and CorFundo. It does nothing while no energy is selected.
        /// </summary>
        void EnergiaAlterada()
        {
            if (this.pkEnergia.SelectedItem == null)
            {
                return;
            }
            try
            {
                var energia = pkEnergia.SelectedItem as EnergiaLOTO;
                this.lblIdentificao.TextColor = Color.FromHex(energia.CorTexto);
                this.lblIdentificao.BackgroundColor = Color.FromHex(energia.CorFundo);

                this.BloqueioAtual.Energia = energia.OID;
                this.BloqueioAtual.EnergiaDescricao = energia.Descricao;
                this.BloqueioAtual.EnergiaCorFundo = energia.CorFundo;
                this.BloqueioAtual.EnergiaCorTexto = energia.CorTexto;

                boxviewiden1.Color = Color.FromHex(energia.CorFundo);
                boxviewiden2.Color = Color.FromHex(energia.CorFundo);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// A new energy choice is applied to BloqueioAtual, then the identification is rebuilt,
        /// since both its letter and its number depend on the energy.
        /// </summary>
        void pkEnergia_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var energia = (sender as CalleRoPicker).SelectedItem as EnergiaLOTO;

                this.BloqueioAtual.Energia = energia.OID;
                this.BloqueioAtual.EnergiaDescricao = energia.Descricao;

                EnergiaAlterada();

                ReordenarIndetificacoes();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Does the same as the hardware back button.
        /// </summary>
        void Voltar_Clicked(object sender, EventArgs e)
        {
            Salvar();
        }
    }
}
