/*
 * Shows and saves the evaluation of one bowtie item: three tappable conformity options, text
 * fields, responsible, date and treatment pickers, and up to three evidence photos. The
 * constructor builds the controls, loads the result record for the item and active user through
 * the facade, and fills the form when that record already holds a conforming or non-conforming
 * value. The Source text of each option's check image doubles as its selected state, and
 * btnDone_Clicked, the back handler and NaoConforme_Tapped all read it. Evidence slots either
 * capture a photo or open a full-screen viewer whose delete and recapture buttons find their slot
 * through an anonymous id. Saving writes the form into objResultado, stores it, uploads evidence,
 * creates follow-up records and replaces this page with a reloaded list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalleRo.Facade;
using CalleRo.Service;
using CalleRo.PCL.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using CalleRo.Domain;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace CalleRo.PCL.Pages.BowTiePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BowtieAvaliacaoPage : ContentPage
	{
        /// <summary>
        /// Every read, save, upload and delete on this page goes through this one facade instance.
        /// </summary>
        private BowTieFacade facade = new BowTieFacade();
        /// <summary>
        /// Result record for the current item and active user, loaded in the constructor.
        /// btnDone_Clicked copies the form into it before saving, and the delete handler clears its
        /// evidence fields. When it is null, btnDone_Clicked shows an error and saves nothing.
        /// </summary>
        private ObjectResultado objResultado;
        /// <summary>
        /// Placeholder for empty evidence slots and their full-size images, used in the constructor
        /// and again after a delete.
        /// </summary>
        private readonly ImageSource fonteCamera = ImageSource.FromResource("CalleRo.Resources.camera.png");

        /// <summary>
        /// Per-slot sources that btnDone_Clicked uploads as evidence. They are set when a photo is
        /// captured or loaded and cleared on delete. A null entry is left out of the upload.
        /// </summary>
        private MediaImageViewSource MediaImage1;
        private MediaImageViewSource MediaImage2;
        private MediaImageViewSource MediaImage3;

        /// <summary>
        /// Set to true after a capture and back to false after a delete, one flag per slot.
        /// </summary>
        private Boolean hasImage1 = false;
        private Boolean hasImage2 = false;
        private Boolean hasImage3 = false;

        private BowtieAvaliacaoPage BowtieAvaliacaoPage_;
        /// <summary>
        /// Built in InitializeComponent and kept as fields so the handlers can read and change
        /// them.
        /// </summary>
        private Label LBLTitulo;
        private Label lblTipoRecorrencia;
        private Image imgConforme;
        private Image imgNaoConforme;
        private Image imgComRestricoes;
        private CalleRoEditorRender TXTAvaliacao;
        private CalleRoEditorRender TXTLocalDetalhadoAvaliacao;
        private CalleroEntry TXTAcaoImediata;
        private CalleRoPicker PKResponsavel;
        private DatePicker DTPickerQuando;
        private CalleRoPicker PKTratamento;
        private CalleRoEditorRender TXTJustificativa;
        private CheckBox CBCancelarTodasAcoesDia;
        private CalleRoImageView imgEvidencia1;
        private CalleRoImageView imgEvidencia2;
        private CalleRoImageView imgEvidencia3;
        /// <summary>
        /// Dark overlay that hosts the full-size evidence images and the delete, recapture and
        /// close buttons. It starts hidden, with opacity 0.
        /// </summary>
        private ContentView absFull;
        private Image BtnDeletar;
        private Image BtnAlterarImg;
        private Image btnClose;
        private Image imgFull1;
        private Image imgFull2;
        private Image imgFull3;
        private CalleRoLoadingGrid LoadingGrid;
        private StackLayout stackPopUpFrame;

        /// <summary>
        /// InitializeComponent has to run first, because it creates every control that the
        /// following lines read or assign.
        /// </summary>
        public BowtieAvaliacaoPage (BowTie bowtie, Boolean botaoAcaoImediata)
		{
			InitializeComponent ();
            lblTipoRecorrencia.Text = bowtie.tipoRecorrencia;
            // Looks up the result for this bowtie item and the logged-in user. The form is only
            // filled when IsValidResultado accepts the record. In that case the Conforme image is
            // shown checked, whichever value was stored.
            objResultado = facade.filterObjResultado(bowtie.IdBowtieItem, App.UsuarioAtivo.idUsuario);

            if (IsValidResultado(objResultado))
            {
                BindObjResultado();
                imgConforme.Source = "bt_check.png";
            }

            // Each picker gets its option list through _objs and is then refreshed with Atualizar.
            // The treatment options come from items of kind "TRA", mapped to Id and Descricao.
            PKResponsavel._objs = facade.Usuario_ObjectPicker();
            PKResponsavel.Atualizar();
            PKTratamento._objs = facade.ItemFind("TRA").Select(o => new ObjectTela { Id = o.IdItem, Descricao = o.Descricao }).ToList();
            PKTratamento.Atualizar();
            TXTAcaoImediata.IsVisible = botaoAcaoImediata;

            // Slots without a loaded photo, and their full-size images, start on the embedded
            // camera resource. The reset after a delete uses the same resource.
            if (imgEvidencia1.Source == null || imgEvidencia1.Source.ToString() == "File: camerac.png")
            {
                imgEvidencia1.Source = fonteCamera;
                imgFull1.Source = fonteCamera;
            }
            if (imgEvidencia2.Source == null || imgEvidencia2.Source.ToString() == "File: camerac.png")
            {
                imgEvidencia2.Source = fonteCamera;
                imgFull2.Source = fonteCamera;
            }
            if (imgEvidencia3.Source == null || imgEvidencia3.Source.ToString() == "File: camerac.png")
            {
                imgEvidencia3.Source = fonteCamera;
                imgFull3.Source = fonteCamera;
            }
        }

        /// <summary>
        /// Builds the whole page in code. BindingContext is the page itself, so paths such as
        /// "EditarCampos", "MostrarAcao", "MostrarJustificativa" and "BowtieAtual" resolve against
        /// page properties. Setting EditarCampos to false disables the option rows, editors,
        /// pickers and overlay buttons together. The final grid holds the main content, absFull,
        /// LoadingGrid and stackPopUpFrame in a single cell, so later children are drawn over
        /// earlier ones. The responsible picker is input-transparent, which lets taps reach the
        /// recognizers on it and on its enclosing stack; both recognizers call
        /// PKResponsavel_Selected.
        /// </summary>
        private void InitializeComponent()
        {
            BowtieAvaliacaoPage_ = this;
            BindingContext = this;
            BackgroundColor = Color.FromHex("#F2F2F2");
            NavigationPage.SetHasNavigationBar(this, false);

            var toolbar = new CalleRoToolbar();
            toolbar.VoltarClicked += CalleRoToolbar_VoltarClicked;

            LBLTitulo = new Label
            {
                Text = "",
                FontSize = 19,
                Margin = new Thickness(0),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            lblTipoRecorrencia = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#828282"),
                HorizontalOptions = LayoutOptions.Start
            };
            lblTipoRecorrencia.SetBinding(Label.TextProperty, "tipoRecorrencia");

            var lblData = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#828282"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            lblData.SetBinding(Label.TextProperty, "data", stringFormat: "{0:ddd dd/MM/yyyy  HH:mm}");

            var stackRecorrencia = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10)
            };
            stackRecorrencia.SetBinding(BindingContextProperty, "BowtieAtual");
            stackRecorrencia.Children.Add(lblTipoRecorrencia);
            stackRecorrencia.Children.Add(lblData);

            imgConforme = new Image();
            imgNaoConforme = new Image();
            imgComRestricoes = new Image();

            var stackCampos = new StackLayout { Spacing = 0, Margin = new Thickness(0, 10) };
            stackCampos.Children.Add(CriarOpcaoAvaliacao("lbl_btConforme", imgConforme, Conforme_Tapped));
            stackCampos.Children.Add(CriarSeparador());
            stackCampos.Children.Add(CriarOpcaoAvaliacao("lbl_btNaoConforme", imgNaoConforme, NaoConforme_Tapped));
            stackCampos.Children.Add(CriarSeparador());
            stackCampos.Children.Add(CriarOpcaoAvaliacao("lbl_btConformeRestricoes", imgComRestricoes, ComrestricoesTapped_Tapped));
            stackCampos.Children.Add(CriarSeparador());

            var lblAvaliacao = CriarRotulo(null, new Thickness(0, 15, 0, 5));
            lblAvaliacao.SetValue(CalleRoLabel.ResourceLanguageProperty, "lbl_btAvaliacao");
            stackCampos.Children.Add(lblAvaliacao);

            TXTAvaliacao = new CalleRoEditorRender { HeightRequest = 90, Margin = new Thickness(0, 0, 0, 5) };
            TXTAvaliacao.SetBinding(IsEnabledProperty, "EditarCampos");
            stackCampos.Children.Add(TXTAvaliacao);

            stackCampos.Children.Add(CriarRotulo("Local detalhado da avaliação:", new Thickness(0, 15, 0, 5)));

            TXTLocalDetalhadoAvaliacao = new CalleRoEditorRender { HeightRequest = 90, Margin = new Thickness(0, 0, 0, 5) };
            TXTLocalDetalhadoAvaliacao.SetBinding(IsEnabledProperty, "EditarCampos");
            stackCampos.Children.Add(TXTLocalDetalhadoAvaliacao);

            var lblAcaoImediata = CriarRotulo("Ação Imediata (O que?):", new Thickness(0, 15, 0, 5));
            lblAcaoImediata.SetBinding(IsVisibleProperty, "MostrarAcao");
            stackCampos.Children.Add(lblAcaoImediata);

            TXTAcaoImediata = new CalleroEntry { BackgroundColor = Color.White, Margin = new Thickness(0, 0, 0, 5) };
            TXTAcaoImediata.SetBinding(IsEnabledProperty, "EditarCampos");
            TXTAcaoImediata.SetBinding(IsVisibleProperty, "MostrarAcao");
            stackCampos.Children.Add(TXTAcaoImediata);

            var gridQuemQuando = new Grid
            {
                Margin = new Thickness(0, 15, 0, 10),
                ColumnSpacing = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 450
            };
            gridQuemQuando.SetBinding(IsEnabledProperty, "EditarCampos");
            gridQuemQuando.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridQuemQuando.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridQuemQuando.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridQuemQuando.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var lblResponsavel = CriarRotulo("Responsável (Quem?):", new Thickness(0, 0, 0, 5));
            Grid.SetColumn(lblResponsavel, 0);
            Grid.SetRow(lblResponsavel, 0);
            gridQuemQuando.Children.Add(lblResponsavel);

            var stackResponsavel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var tapStackResponsavel = new TapGestureRecognizer();
            tapStackResponsavel.Tapped += PKResponsavel_Selected;
            stackResponsavel.GestureRecognizers.Add(tapStackResponsavel);
            Grid.SetColumn(stackResponsavel, 0);
            Grid.SetRow(stackResponsavel, 1);

            PKResponsavel = new CalleRoPicker
            {
                Margin = new Thickness(5, 0, 5, 5),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                InputTransparent = true
            };
            PKResponsavel.SetValue(CalleRoPicker.ImageWidthProperty, 21);
            PKResponsavel.SetValue(CalleRoPicker.ImageHeightProperty, 20);
            PKResponsavel.SetValue(CalleRoPicker.ImageAlignmentProperty, ImageAlignment.Right);
            var tapResponsavel = new TapGestureRecognizer();
            tapResponsavel.Tapped += PKResponsavel_Selected;
            PKResponsavel.GestureRecognizers.Add(tapResponsavel);
            stackResponsavel.Children.Add(PKResponsavel);
            gridQuemQuando.Children.Add(stackResponsavel);

            var lblQuando = CriarRotulo("Data (Quando?):", new Thickness(0, 0, 0, 5));
            Grid.SetColumn(lblQuando, 1);
            Grid.SetRow(lblQuando, 0);
            gridQuemQuando.Children.Add(lblQuando);

            DTPickerQuando = new DatePicker();
            Grid.SetColumn(DTPickerQuando, 1);
            Grid.SetRow(DTPickerQuando, 1);
            gridQuemQuando.Children.Add(DTPickerQuando);
            stackCampos.Children.Add(gridQuemQuando);

            stackCampos.Children.Add(CriarRotulo("Tratamento:", new Thickness(0, 15, 0, 5)));

            PKTratamento = new CalleRoPicker { AutomationId = "PK_Tratamento", HeightRequest = 35 };
            PKTratamento.SetValue(CalleRoPicker.ImageWidthProperty, 20);
            PKTratamento.SetValue(CalleRoPicker.ImageHeightProperty, 20);
            PKTratamento.SetValue(CalleRoPicker.ImageAlignmentProperty, ImageAlignment.Right);
            PKTratamento.SelectedIndexChanged += PKTratamento_SelectedIndexChanged;
            stackCampos.Children.Add(PKTratamento);

            var lblJustificativa = CriarRotulo("Justificativa:", new Thickness(0, 15, 0, 5));
            lblJustificativa.SetBinding(IsEnabledProperty, "EditarCampos");
            lblJustificativa.SetBinding(IsVisibleProperty, "MostrarJustificativa");
            stackCampos.Children.Add(lblJustificativa);

            TXTJustificativa = new CalleRoEditorRender { HeightRequest = 90, Margin = new Thickness(0, 0, 0, 5) };
            TXTJustificativa.SetBinding(IsEnabledProperty, "EditarCampos");
            TXTJustificativa.SetBinding(IsVisibleProperty, "MostrarJustificativa");
            stackCampos.Children.Add(TXTJustificativa);

            var gridCancelar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            gridCancelar.SetBinding(IsEnabledProperty, "EditarCampos");
            gridCancelar.SetBinding(IsVisibleProperty, "MostrarJustificativa");
            gridCancelar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            gridCancelar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            CBCancelarTodasAcoesDia = new CheckBox
            {
                Margin = new Thickness(0, 0, 0, 5),
                HeightRequest = 30,
                WidthRequest = 30
            };
            Grid.SetColumn(CBCancelarTodasAcoesDia, 0);
            gridCancelar.Children.Add(CBCancelarTodasAcoesDia);

            var lblCancelar = CriarRotulo(null, new Thickness(0, 0, 0, 5));
            lblCancelar.VerticalOptions = LayoutOptions.FillAndExpand;
            lblCancelar.VerticalTextAlignment = TextAlignment.Center;
            lblCancelar.HorizontalOptions = LayoutOptions.FillAndExpand;
            var spanData = new Span();
            spanData.SetBinding(Span.TextProperty, "BowtieAtual.data", stringFormat: "{0:dd/MM/yyyy}");
            var textoCancelar = new FormattedString();
            textoCancelar.Spans.Add(new Span { Text = "Deseja cancelar as ações desse controle para o dia: " });
            textoCancelar.Spans.Add(spanData);
            lblCancelar.FormattedText = textoCancelar;
            Grid.SetColumn(lblCancelar, 1);
            gridCancelar.Children.Add(lblCancelar);
            stackCampos.Children.Add(gridCancelar);

            var gridEvidencias = new Grid
            {
                Margin = new Thickness(0, 25, 0, 10),
                ColumnSpacing = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 450
            };
            gridEvidencias.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridEvidencias.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridEvidencias.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            imgEvidencia1 = CriarEvidencia(0, Evidencia1_Tapped);
            imgEvidencia2 = CriarEvidencia(1, Evidencia2_Tapped);
            imgEvidencia3 = CriarEvidencia(2, Evidencia3_Tapped);
            gridEvidencias.Children.Add(imgEvidencia1);
            gridEvidencias.Children.Add(imgEvidencia2);
            gridEvidencias.Children.Add(imgEvidencia3);
            stackCampos.Children.Add(gridEvidencias);

            var stackConteudo = new StackLayout { Spacing = 0 };
            stackConteudo.Children.Add(LBLTitulo);
            stackConteudo.Children.Add(stackRecorrencia);
            stackConteudo.Children.Add(stackCampos);

            var scroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Content = stackConteudo
            };

            var frame = new Frame
            {
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scroll
            };

            var stackPrincipal = new StackLayout { Spacing = 0 };
            stackPrincipal.Children.Add(toolbar);
            stackPrincipal.Children.Add(frame);

            BtnDeletar = new Image
            {
                Source = "delete.png",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            BtnDeletar.SetBinding(IsEnabledProperty, "EditarCampos");
            var tapDeletar = new TapGestureRecognizer();
            tapDeletar.Tapped += DeletarEvidencia_Click;
            BtnDeletar.GestureRecognizers.Add(tapDeletar);

            BtnAlterarImg = new Image
            {
                Source = "camera.png",
                WidthRequest = 45,
                HeightRequest = 45,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            BtnAlterarImg.SetBinding(IsEnabledProperty, "EditarCampos");
            var tapAlterar = new TapGestureRecognizer();
            tapAlterar.Tapped += RecapturarEvidencia_Click;
            BtnAlterarImg.GestureRecognizers.Add(tapAlterar);

            btnClose = new Image
            {
                Source = "close.png",
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            var tapClose = new TapGestureRecognizer();
            tapClose.Tapped += imgClose_Click;
            btnClose.GestureRecognizers.Add(tapClose);

            var stackBotoes = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 15
            };
            Grid.SetRow(stackBotoes, 1);
            stackBotoes.Children.Add(BtnDeletar);
            stackBotoes.Children.Add(BtnAlterarImg);
            stackBotoes.Children.Add(btnClose);

            var gridImagens = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(gridImagens, 2);
            gridImagens.Children.Add(new ActivityIndicator
            {
                Color = Color.White,
                HeightRequest = 64,
                WidthRequest = 64,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsEnabled = true,
                IsVisible = true
            });
            imgFull1 = CriarImagemCheia();
            imgFull2 = CriarImagemCheia();
            imgFull3 = CriarImagemCheia();
            gridImagens.Children.Add(imgFull1);
            gridImagens.Children.Add(imgFull2);
            gridImagens.Children.Add(imgFull3);

            var gridPopUp = new Grid { Padding = new Thickness(10, 0) };
            gridPopUp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            gridPopUp.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridPopUp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            gridPopUp.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridPopUp.Children.Add(stackBotoes);
            gridPopUp.Children.Add(gridImagens);

            absFull = new ContentView
            {
                BackgroundColor = Color.FromHex("#E5000000"),
                Opacity = 0,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = gridPopUp
            };

            LoadingGrid = new CalleRoLoadingGrid { IsVisible = false };

            stackPopUpFrame = new StackLayout
            {
                BackgroundColor = Color.FromHex("#E5000000"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 20),
                IsVisible = false
            };

            var gridPagina = new Grid();
            gridPagina.Children.Add(stackPrincipal);
            gridPagina.Children.Add(absFull);
            gridPagina.Children.Add(LoadingGrid);
            gridPagina.Children.Add(stackPopUpFrame);

            Content = gridPagina;
        }

        /// <summary>
        /// Builds one evaluation option row: a localized label in a star column and the passed
        /// check image in a 40-wide column. A tap anywhere on the row runs the handler. The image
        /// is passed in, not created here, so the caller's field keeps the reference whose Source
        /// is later read as the selected state.
        /// </summary>
        private Grid CriarOpcaoAvaliacao(string resourceLanguage, Image imagem, EventHandler tapped)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Binding IsEnabled to EditarCampos makes the row ignore taps while editing is off.
            grid.SetBinding(IsEnabledProperty, "EditarCampos");
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            grid.GestureRecognizers.Add(tap);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var label = new CalleRoLabel
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 18,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10)
            };
            label.SetValue(CalleRoLabel.ResourceLanguageProperty, resourceLanguage);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            // Every option starts out unchecked. btnDone_Clicked and the back handler test for
            // this file name, or for "bt_check", with Contains, so renaming either image changes
            // those decisions.
            imagem.Source = "bt_uncheckgray.png";
            imagem.Margin = new Thickness(0, 20);
            imagem.HeightRequest = 40;
            imagem.WidthRequest = 40;
            imagem.HorizontalOptions = LayoutOptions.EndAndExpand;
            imagem.VerticalOptions = LayoutOptions.CenterAndExpand;
            Grid.SetColumn(imagem, 1);
            grid.Children.Add(imagem);

            return grid;
        }

        private BoxView CriarSeparador()
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.FromHex("#D6D6D6")
            };
        }

        /// <summary>
        /// A null text leaves Text unset, so the caller can supply a resource key or FormattedText
        /// instead.
        /// </summary>
        private CalleRoLabel CriarRotulo(string texto, Thickness margem)
        {
            var label = new CalleRoLabel
            {
                Margin = margem,
                TextColor = Color.Black,
                FontSize = 17
            };
            if (texto != null)
            {
                label.Text = texto;
            }
            return label;
        }

        /// <summary>
        /// Builds one evidence slot in the given column of the three-column evidence grid. The
        /// empty image is "camerac.png", and the constructor and BindObjResultado test a slot's
        /// Source text against "File: camerac.png".
        /// </summary>
        private CalleRoImageView CriarEvidencia(int coluna, EventHandler tapped)
        {
            var img = new CalleRoImageView
            {
                EmptyImagesource = "camerac.png",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(img, coluna);
            // Binding HeightRequest to the view's own Width keeps the slot square. With a width
            // request of 450 and spacing 10, each of the three star columns is (450 - 20) / 3 ≈
            // 143 wide.
            img.SetBinding(HeightRequestProperty, new Binding("Width", source: img));
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            img.GestureRecognizers.Add(tap);
            return img;
        }

        /// <summary>
        /// Full-size images start hidden. CustomizeImage shows the one for the tapped slot, and
        /// imgClose_Click hides all three.
        /// </summary>
        private Image CriarImagemCheia()
        {
            return new Image
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// A null record returns false. Otherwise the record counts only when NaoconformeAno or
        /// ConformeAno is non-null, so a record with only RestricoesAno set does not fill the form.
        /// </summary>
        private Boolean IsValidResultado(ObjectResultado objResultado)
        {
            if (objResultado != null)
            {
                if (objResultado.NaoconformeAno != null)
                {
                    return true;
                }

                if (objResultado.ConformeAno != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the stored text, date, responsible, treatment and justification into the
        /// controls. It then loads this result's evidence list and places image files into slots.
        /// </summary>
        private void BindObjResultado()
        {

            TXTAvaliacao.Text = objResultado.DescAvaliacao;
            TXTLocalDetalhadoAvaliacao.Text = objResultado.LocalAvaliacao;
            TXTAcaoImediata.Text = objResultado.DescAcaoImediata;
            DTPickerQuando.Date = objResultado.DtEfetuada;
            PKResponsavel.Text = objResultado.UsuarioRespAcao;
            PKTratamento.Text = objResultado.TratamentoNaoConforme;
            TXTJustificativa.Text = objResultado.JustificativaTratNaoConforme;

            var listEvidencia = facade.Evidencia_objetoResultado(objResultado.IdObjetoResultado);

            foreach (var evidenciaTela in listEvidencia)
            {
                // Only these extensions are accepted, compared exactly with the leading dot. A
                // ".JPG" entry, for example, is skipped.
                if (evidenciaTela.TipoArquivo == ".bmp" ||
                    evidenciaTela.TipoArquivo == ".gif" ||
                    evidenciaTela.TipoArquivo == ".ico" ||
                    evidenciaTela.TipoArquivo == ".jpg" ||
                    evidenciaTela.TipoArquivo == ".jpeg" ||
                    evidenciaTela.TipoArquivo == ".png" ||
                    evidenciaTela.TipoArquivo == ".tiff" ||
                    evidenciaTela.TipoArquivo == ".ttif")
                {
                    // Each accepted image goes into the first slot whose source text is still the
                    // empty placeholder. With four image evidences, the first three fill slots 1
                    // to 3 and the fourth finds no free slot and is ignored.
                    if (imgEvidencia1.Source.ToString() == "File: camerac.png" ||
                        imgEvidencia1.Source.ToString() == "File: camerac.png")
                    {
                        imgEvidencia1.Source = evidenciaTela.UrlEvidencia;
                        imgFull1.Source = evidenciaTela.UrlEvidencia;
                        // The as-cast gives null when UrlEvidencia is not a MediaImageViewSource,
                        // and the slot is then left out of the evidence upload on save.
                        MediaImage1 = evidenciaTela.UrlEvidencia as MediaImageViewSource;
                    }
                    else if (imgEvidencia2.Source.ToString() == "File: camerac.png" ||
                        imgEvidencia2.Source.ToString() == "File: camerac.png")
                    {
                        imgEvidencia2.Source = evidenciaTela.UrlEvidencia;
                        imgFull2.Source = evidenciaTela.UrlEvidencia;
                        MediaImage2 = evidenciaTela.UrlEvidencia as MediaImageViewSource;
                    }
                    else if (imgEvidencia3.Source.ToString() == "File: camerac.png" ||
                        imgEvidencia3.Source.ToString() == "File: camerac.png")
                    {
                        imgEvidencia3.Source = evidenciaTela.UrlEvidencia;
                        imgFull3.Source = evidenciaTela.UrlEvidencia;
                        MediaImage3 = evidenciaTela.UrlEvidencia as MediaImageViewSource;
                    }
                }
            }
        }
        /// <summary>
        /// Only checks this option. The other two keep whatever image they have, and
        /// btnDone_Clicked chooses among checked options in a fixed order.
        /// </summary>
        private void Conforme_Tapped(object sender, EventArgs e)
        {
            imgConforme.Source = "bt_check.png";
        }

        /// <summary>
        /// Checks the non-conforming option. For an item other than the default non-conforming
        /// treatment, it also prefills the follow-up and stores it right away through
        /// ObjetoResultadoNaoConforme_Update, with the loading overlay shown during the call.
        /// </summary>
        private async void NaoConforme_Tapped(object sender, EventArgs e)
        {
            imgNaoConforme.Source = "bt_check.png";
            if (BowtieAtual.IdBowtieItem != this.facade.tratamentoPadraoNConforme)
            {
                imgNaoConforme.Source = "bt_check.png";
                DTPickerQuando.Date = DateTime.Now.Date;
                PKResponsavel.Text = App.UsuarioAtivo.noUsuario;
                // Selects the list position plus one. A user at position 2 of _objs gives
                // SelectedIndex 3, and a user missing from the list gives -1 + 1 = 0. The
                // treatment line below follows the same rule.
                PKResponsavel.SelectedIndex = PKResponsavel._objs.FindIndex(o => o.Id == App.UsuarioAtivo.idUsuario) + 1;
                PKTratamento.SelectedIndex = PKTratamento._objs.FindIndex(o => o.Id == this.facade.tratamentoPadraoNConforme) + 1;
                TXTJustificativa.Text = "";
                ShowLoadingFullScreen();
                var result = await facade.ObjetoResultadoNaoConforme_Update(objResultado, BowtieAtual);
                HideLoadingFullScreen();
            }
        }

        private void ComrestricoesTapped_Tapped(object sender, EventArgs e)
        {
            imgComRestricoes.Source = "bt_check.png";
        }

        /// <summary>
        /// The button is disabled at once so a second tap cannot start another save, and every
        /// early return re-enables it before alerting. Items matching the default non-conforming
        /// treatment always need responsible, date and treatment. Other items need at least one
        /// option checked, and need the full field set only when the non-conforming option is
        /// checked.
        /// </summary>
        private async void btnDone_Clicked(object sender, System.EventArgs e)
        {
            btnDone.IsEnabled = false;
            if (objResultado == null)
            {
                btnDone.IsEnabled = true;
                await DisplayAlert("Atenção", "Ocorreu um erro inesperado ao tentar salvar avaliação.", "OK");
                return;
            }
            if (BowtieAtual.IdBowtieItem == facade.tratamentoPadraoNConforme)
            {
                if (IsNullOrEmpty(PKResponsavel.Text))
                {
                    btnDone.IsEnabled = true;
                    await DisplayAlert("Atenção", "Informe o responsável pela execução original.", "OK");
                    PKResponsavel.Focus();
                    return;
                }

                if (IsNullOrEmpty(DTPickerQuando.Date.ToString().Replace("/", "")) || DTPickerQuando.Date.ToString().Replace("/", "") == "00000000")
                {
                    btnDone.IsEnabled = true;
                    await DisplayAlert("Atenção", "Informe a data.", "OK");
                    DTPickerQuando.Focus();
                    return;
                }

                if (IsNullOrEmpty(PKTratamento.Text))
                {
                    btnDone.IsEnabled = true;
                    await DisplayAlert("Atenção", "Informe o tratamento.", "OK");
                    PKTratamento.Focus();
                    return;
                }
                // When the chosen treatment equals the default one, an empty justification
                // triggers a Sim/Não prompt. Sim continues and Não returns with focus on the
                // justification. The treatment choice decides between the two SituacaoTratamento
                // codes.
                if (PKTratamento.Text == this.facade.tratamentoPadraoNConforme)
                {
                    if (IsNullOrEmpty(TXTJustificativa.Text))
                    {
                        btnDone.IsEnabled = true;
                        var acceptJust = await DisplayAlert("Confirmação", "Deseja avançar sem informar a justificativa?", "Sim", "Não");
                        if (acceptJust == false)
                        {
                            TXTJustificativa.Focus();
                            return;
                        }
                    }
                    objResultado.SituacaoTratamento = "NNN";
                }
                else
                {
                    objResultado.SituacaoTratamento = "SSS";
                }
            }
            else
            {
                // All three images still show the unchecked file, so no option was chosen and
                // nothing is saved.
                if (imgConforme.Source.ToString().Contains("bt_uncheckgray.png") && imgNaoConforme.Source.ToString().Contains("bt_uncheckgray.png") && imgComRestricoes.Source.ToString().Contains("bt_uncheckgray.png"))
                {
                    btnDone.IsEnabled = true;
                    await DisplayAlert("Atenção", "Informe pelo menos um tipo de avaliação", "OK");
                    return;
                }

                if (imgNaoConforme.Source.ToString().Contains("bt_check"))
                {

                    if (IsNullOrEmpty(TXTAvaliacao.Text))
                    {
                        btnDone.IsEnabled = true;
                        await DisplayAlert("Atenção", "Informe o que foi avaliado.", "OK");
                        TXTAvaliacao.Focus();
                        return;
                    }

                    if (IsNullOrEmpty(TXTLocalDetalhadoAvaliacao.Text))
                    {
                        btnDone.IsEnabled = true;
                        await DisplayAlert("Atenção", "Informe o local detalhado da avaliação.", "OK");
                        TXTLocalDetalhadoAvaliacao.Focus();
                        return;
                    }

                    if (IsNullOrEmpty(PKResponsavel.Text))
                    {
                        btnDone.IsEnabled = true;
                        await DisplayAlert("Atenção", "Informe o responsável pela execução original.", "OK");
                        PKResponsavel.Focus();
                        return;
                    }

                    if (IsNullOrEmpty(DTPickerQuando.Date.ToString().Replace("/", "")) || DTPickerQuando.Date.ToString().Replace("/", "") == "00000000")
                    {
                        btnDone.IsEnabled = true;
                        await DisplayAlert("Atenção", "Informe a data.", "OK");
                        DTPickerQuando.Focus();
                        return;
                    }

                    if (IsNullOrEmpty(PKTratamento.Text))
                    {
                        btnDone.IsEnabled = true;
                        await DisplayAlert("Atenção", "Informe o tratamento.", "OK");
                        PKTratamento.Focus();
                        return;
                    }

                    if (PKTratamento.Text == this.facade.tratamentoPadraoNConforme)
                    {
                        if (IsNullOrEmpty(TXTJustificativa.Text))
                        {
                            btnDone.IsEnabled = true;
                            var acceptJust = await DisplayAlert("Confirmação", "Deseja avançar sem informar a justificativa?", "Sim", "Não");
                            if (acceptJust == false)
                            {
                                TXTJustificativa.Focus();
                                return;
                            }
                        }
                        objResultado.SituacaoTratamento = "NNN";
                    }
                    else
                    {
                        objResultado.SituacaoTratamento = "SSS";
                    }
                }
            }

            ShowLoadingFullScreen();

            // The sync status starts at "E" and may be replaced twice. It becomes "A" when the
            // non-conforming image is not unchecked, then "S" when both the restricted and the
            // conforming images are not unchecked. For example, conforming plus restricted checked
            // ends at "S", and only non-conforming checked ends at "A".
            objResultado.StatusSincroniza = "E";
            objResultado.UsuarioAlt = App.UsuarioAtivo.idUsuario;
            objResultado.Plano = "0023083";

            // Form fields are written into the record only in this case. Otherwise the values
            // loaded earlier stay as they were.
            if (!imgNaoConforme.Source.ToString().Contains("bt_uncheckgray"))
            {
                objResultado.StatusSincroniza = "A";
                objResultado.DescAvaliacao = TXTAvaliacao.Text;
                objResultado.LocalAvaliacao = TXTLocalDetalhadoAvaliacao.Text;
                objResultado.DescAcaoImediata = TXTAcaoImediata.Text;
                objResultado.DtEfetuada = DTPickerQuando.Date;
                objResultado.UsuarioRespAcao = PKResponsavel.Text;
                objResultado.TratamentoNaoConforme = PKTratamento.Text;
                objResultado.JustificativaTratNaoConforme = TXTJustificativa.Text;
            }

            // Only one label is written, in the priority restricted, then conforming, then
            // non-conforming. With conforming and restricted both checked, only RestricoesAno is
            // set. Labels already on the loaded record are not cleared.
            if (imgComRestricoes.Source.ToString().Contains("bt_check"))
            {
                objResultado.RestricoesAno = "Em Condições com restrições";
            }
            else if (imgConforme.Source.ToString().Contains("bt_check"))
            {
                objResultado.ConformeAno = "Em Conformidade";
            }
            else if (imgNaoConforme.Source.ToString().Contains("bt_check"))
            {
                objResultado.NaoconformeAno = "Não Conformidade";
            }

            if (BowtieAtual.IdBowtieItem == facade.tratamentoPadraoNConforme)
            {
                // For the default-treatment item, an empty receipt date, or one whose text is
                // eight zeros, takes the date from the picker.
                if (objResultado.DtRecebimento == null || objResultado.DtRecebimento.ToString() == "00000000")
                {
                    objResultado.DtRecebimento = DTPickerQuando.Date;
                }
            }

            if (!imgComRestricoes.Source.ToString().Contains("bt_uncheckgray") &&
                    !imgConforme.Source.ToString().Contains("bt_uncheckgray"))
            {
                objResultado.StatusSincroniza = "S";
            }

            // Evidence upload, follow-up records, cache clearing and navigation all happen only
            // after the record update succeeds.
            if (await facade.ObjetoResultado_Update(objResultado))
            {

                // Evidence is uploaded only when the conforming image is not unchecked. Each
                // non-null slot is sent, and the returned value is stored in the matching
                // Evidencia field.
                if (!imgConforme.Source.ToString().Contains("bt_uncheckgray.png"))
                {
                    if (MediaImage1 != null)
                    {
                        objResultado.Evidencia1 = await facade.CriarEvidencia(MediaImage1, objResultado);
                    }

                    if (MediaImage2 != null)
                    {
                        objResultado.Evidencia2 = await facade.CriarEvidencia(MediaImage2, objResultado);
                    }

                    if (MediaImage3 != null)
                    {
                        objResultado.Evidencia3 = await facade.CriarEvidencia(MediaImage3, objResultado);
                    }
                }

                // Follow-up after the save. The default-treatment item updates the sync status by
                // IdBowtie. With restrictions checked, a non-conforming result is created.
                // Otherwise one is created with today's date as yyyyMMdd, the id of item
                // "TRA"/"00004" and the active user's Id.
                if (BowtieAtual.IdBowtieItem == facade.tratamentoPadraoNConforme)
                {
                    await facade.Bowtie_retornoTratamentoNaoConformeStatusSincroniza(objResultado.IdBowtie);
                }
                else
                {
                    if (!imgComRestricoes.Source.ToString().Contains("bt_uncheckgray"))
                    {
                        await facade.ResultadoNaoConforme_Create(BowtieAtual, objResultado);
                    }
                    else
                    {
                        var result = facade.Usuario_Find(App.UsuarioAtivo.idUsuario);
                        var TratamentoNaoConforme = facade.ItemFind("TRA", "00004").FirstOrDefault().Id;
                        await facade.ObjetoResultadoNaoConforme_Create(BowtieAtual, DateTime.Now.ToString("yyyyMMdd"), TratamentoNaoConforme, result.Id);
                    }
                }

                await facade.CleanCache();

                // Inserting a new list page below this one and then popping replaces this page
                // with a list rebuilt from the current data, instead of returning to the earlier
                // list instance.
                Navigation.InsertPageBefore(new BowtieListPage(facade.Bowtie_GetTratamentosListView(objResultado.IdBowtie)), this);
                await Navigation.PopAsync();
            }
            else
            {
                // The failure path re-enables the button and hides the loading overlay before
                // alerting, and the page stays open so the user can retry.
                btnDone.IsEnabled = true;
                HideLoadingFullScreen();
                await DisplayAlert("Atenção", "Ocorreu um erro inesperado ao tentar salvar avaliação.", "OK");
            }
            btnDone.IsEnabled = true;
        }

        /// <summary>
        /// Asks for confirmation before leaving when the form shows any input: a checked option, an
        /// evidence source whose text contains "File", or non-empty evaluation, location or
        /// immediate-action text. Otherwise it goes straight back. Leaving swaps in a fresh list
        /// page, as the save path does.
        /// </summary>
        private async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            if (objResultado != null)
            {
                if (imgConforme.Source.ToString().Contains("bt_check.png") || imgNaoConforme.Source.ToString().Contains("bt_check.png") ||
                    imgComRestricoes.Source.ToString().Contains("bt_check.png") || imgEvidencia1.Source.ToString().Contains("File") ||
                    imgEvidencia2.Source.ToString().Contains("File") || imgEvidencia3.Source.ToString().Contains("File") ||
                    !string.IsNullOrEmpty(TXTAvaliacao.Text) || !string.IsNullOrEmpty(TXTLocalDetalhadoAvaliacao.Text) ||
                    !string.IsNullOrEmpty(TXTAcaoImediata.Text)
                    )
                {

                    var putBackSoft = await DisplayAlert("Voltar", "Deseja realmente voltar para lista de avaliações sem salvar as alterações?", "Sim", "Não");

                    if (putBackSoft)
                    {
                        Navigation.InsertPageBefore(new BowtieListPage(facade.Bowtie_GetTratamentosListView(objResultado.IdBowtie)), this);
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    Navigation.InsertPageBefore(new BowtieListPage(facade.Bowtie_GetTratamentosListView(objResultado.IdBowtie)), this);
                    await Navigation.PopAsync();
                }
            }
            else
            {
                Navigation.InsertPageBefore(new BowtieListPage(facade.Bowtie_GetTratamentosListView(objResultado.IdBowtie)), this);
                await Navigation.PopAsync();
            }
            return;
        }

        /// <summary>
        /// Opens the user selection page only when the facade reports the service online. The
        /// picker is passed through SetObjReturn. When offline, only an alert is shown.
        /// </summary>
        private async void PKResponsavel_Selected(object sender, EventArgs e)
        {
            var status = await facade.GetServiceStatus();
            if (status == ServiceCheckStatus.Online)
            {
                var controlePage = new UsuarioPicker();
                controlePage.SetObjReturn(PKResponsavel);
                await Navigation.PushAsync(controlePage);
            }
            else
            {
                await DisplayAlert("Atenção", "Você só pode alterar o responsável pela execução quando estiver online.", "OK");
            }
        }

        /// <summary>
        /// The justification editor is shown and focused only when the selected treatment text
        /// equals App.TratamentoPadraoNaoConforme, and it is hidden for any other choice.
        /// </summary>
        private void PKTratamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PKTratamento.Text == App.TratamentoPadraoNaoConforme)
            {
                TXTJustificativa.IsVisible = true;
                TXTJustificativa.Focus();
            }
            else
            {
                TXTJustificativa.IsVisible = false;
            }
        }

        /// <summary>
        /// The three slot handlers differ only in which evidence view they pass to CustomizeImage.
        /// </summary>
        async void Evidencia1_Tapped(object sender, EventArgs e)
        {
            await CustomizeImage(imgEvidencia1);
        }

        async void Evidencia2_Tapped(object sender, EventArgs e)
        {
            await CustomizeImage(imgEvidencia2);
        }

        async void Evidencia3_Tapped(object sender, EventArgs e)
        {
            await CustomizeImage(imgEvidencia3);
        }
        /// <summary>
        /// Works only while online. If the tapped slot's source differs from a source newly created
        /// from the camera resource, it opens the viewer. Otherwise it captures a photo through the
        /// media plugin and App.ColetarEvidencia, using the captured file's path, or the fonte
        /// argument when one is given.
        /// </summary>
        private async Task CustomizeImage(Image img, FileSource fonte = null)
        {
            var status = await facade.GetServiceStatus();
            if (status == ServiceCheckStatus.Online)
            {
                if ((img == imgEvidencia1 && imgEvidencia1.Source != ImageSource.FromResource("CalleRo.Resources.camera.png"))
                             || (img == imgEvidencia2 && imgEvidencia2.Source != ImageSource.FromResource("CalleRo.Resources.camera.png"))
                             || (img == imgEvidencia3 && imgEvidencia3.Source != ImageSource.FromResource("CalleRo.Resources.camera.png")))
                {
                    absFull.IsVisible = true;
                    absFull.IsVisibleInHierarchy = true;
                    absFull.IsEnabled = true;
                    absFull.Opacity = 1;
                    (Content as Grid).RaiseChild(absFull);
                    stackPopUpFrame.IsVisible = true;
                    stackPopUpFrame.IsVisibleInHierarchy = true;
                    stackPopUpFrame.IsEnabled = true;
                    stackPopUpFrame.Opacity = 1;

                    if (img == imgEvidencia1)
                    {
                        imgFull1.Source = MediaImage1;
                        imgFull1.IsVisible = true;
                        imgFull1.IsVisibleInHierarchy = true;
                        imgFull1.IsEnabled = true;
                        // The anonymous id object tells the delete and recapture handlers which
                        // slot the viewer is showing. They read its "id" property by reflection.
                        // Each opening overwrites it, so only the last opened slot is kept.
                        BtnDeletar.BindingContext = new { id = 1 };
                        BtnAlterarImg.BindingContext = new { id = 1 };
                    }
                    if (img == imgEvidencia2)
                    {
                        imgFull2.Source = MediaImage2;
                        imgFull2.IsVisible = true;
                        imgFull2.IsVisibleInHierarchy = true;
                        imgFull2.IsEnabled = true;
                        BtnDeletar.BindingContext = new { id = 2 };
                        BtnAlterarImg.BindingContext = new { id = 2 };
                    }
                    if (img == imgEvidencia3)
                    {
                        imgFull3.Source = MediaImage3;
                        imgFull3.IsVisible = true;
                        imgFull3.IsVisibleInHierarchy = true;
                        imgFull3.IsEnabled = true;
                        BtnDeletar.BindingContext = new { id = 3 };
                        BtnAlterarImg.BindingContext = new { id = 3 };
                    }
                }
                else
                {
                    if (await CrossMedia.Current.Initialize())
                    {
                        string caminhoRetorno;

                        if (await App.ColetarEvidencia(true))
                        {
                            if (fonte == null)
                            {

                                // App.Destino is read as a MediaFile after a successful
                                // collection, and its Path becomes a file image source for the
                                // slot.
                                caminhoRetorno = (App.Destino as Plugin.Media.Abstractions.MediaFile).Path;
                                img.Source = ImageSource.FromFile(caminhoRetorno);
                            }
                            else
                            {
                                img.Source = fonte;
                            }
                            if (img == imgEvidencia1)
                            {
                                hasImage1 = true;

                                // The as-cast gives null when the new source is not a
                                // MediaImageViewSource. The size is then not set, and this slot is
                                // left out of the evidence upload on save. On success the size is
                                // fixed at 500 by 500.
                                MediaImage1 = img.Source as MediaImageViewSource;
                                if (MediaImage1 != null)
                                {
                                    MediaImage1.Width = 500;
                                    MediaImage1.Height = 500;
                                }
                            }
                            if (img == imgEvidencia2)
                            {
                                hasImage2 = true;
                                MediaImage2 = img.Source as MediaImageViewSource;
                                if (MediaImage2 != null)
                                {
                                    MediaImage2.Width = 500;
                                    MediaImage2.Height = 500;
                                }
                            }
                            if (img == imgEvidencia3)
                            {
                                hasImage3 = true;
                                MediaImage3 = img.Source as MediaImageViewSource;
                                if (MediaImage3 != null)
                                {
                                    MediaImage3.Width = 500;
                                    MediaImage3.Height = 500;
                                }
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Houve um erro ao tentar acessar a câmera do dispositivo.", "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert("Atenção", "Você só pode alterar uma foto quando estiver online.", "OK");
            }
        }

        /// <summary>
        /// Reads the slot id from the button's binding context. An id of 1 or 2 picks that slot,
        /// and any other value, null included, picks slot 3. For example, id 2 gives imgEvidencia2.
        /// </summary>
        async private void RecapturarEvidencia_Click(object sender, EventArgs e)
        {
            var target = ((sender as Image).BindingContext);

            var id = (target.GetType().GetProperty("id").GetValue(target) as int?);

            var img = id == 1 ? imgEvidencia1 : id == 2 ? imgEvidencia2 : imgEvidencia3;

            await CustomizeImage(img);
        }

        /// <summary>
        /// Works only while online, and only after the user confirms. The viewer is closed first.
        /// The slot and its full image are then reset to the camera placeholder, and its source and
        /// Evidencia value are cleared. The remote delete is awaited only after this local reset.
        /// </summary>
        async private void DeletarEvidencia_Click(object sender, EventArgs e)
        {
            var status = await facade.GetServiceStatus();
            if (status == ServiceCheckStatus.Online)
            {
                var target = ((sender as Image).BindingContext);

                var id = (target.GetType().GetProperty("id").GetValue(target) as int?);

                if (await DisplayAlert("Atenção", "Deseja realmente deletar essa evidência?", "Sim", "Não"))
                {
                    Image img = id == 1 ? imgEvidencia1 : id == 2 ? imgEvidencia2 : imgEvidencia3;

                    var source = fonteCamera;

                    imgClose_Click(new Object(), new EventArgs());

                    if (id == 1)
                    {
                        hasImage1 = false;
                        MediaImage1 = null;
                        objResultado.Evidencia1 = "";
                        img.Source = source;
                        imgFull1.Source = source;
                        // A non-empty stored evidence id means the photo exists remotely. It is
                        // deleted through the facade and the id is cleared, so a repeated delete
                        // on this slot skips the remote call.
                        if (objResultado.IdEvidencia1 != "")
                        {
                            await facade.Evidencia_Delete(objResultado.IdEvidencia1);
                            objResultado.IdEvidencia1 = "";
                        }
                    }
                    else if (id == 2)
                    {
                        hasImage2 = false;
                        MediaImage2 = null;
                        objResultado.Evidencia2 = "";
                        img.Source = source;
                        imgFull2.Source = source;
                        if (objResultado.IdEvidencia2 != "")
                        {
                            await facade.Evidencia_Delete(objResultado.IdEvidencia2);
                            objResultado.IdEvidencia2 = "";
                        }
                    }
                    else if (id == 3)
                    {
                        hasImage3 = false;
                        MediaImage3 = null;
                        objResultado.Evidencia3 = "";
                        img.Source = source;
                        imgFull3.Source = source;
                        if (objResultado.IdEvidencia3 != "")
                        {
                            await facade.Evidencia_Delete(objResultado.IdEvidencia3);
                            objResultado.IdEvidencia3 = "";
                        }
                    }
                }
            }
            else
            {
                await DisplayAlert("Atenção", "Você só pode deletar uma foto quando estiver online.", "OK");
            }
        }

        /// <summary>
        /// Hides the overlay, the popup frame and all three full-size images, whichever slot was
        /// open. The delete handler also calls it directly with placeholder arguments.
        /// </summary>
        private void imgClose_Click(object sender, EventArgs e)
        {
            absFull.IsVisible = false;
            absFull.IsVisibleInHierarchy = false;
            absFull.IsEnabled = false;
            stackPopUpFrame.IsVisible = false;
            stackPopUpFrame.IsVisibleInHierarchy = false;
            stackPopUpFrame.IsEnabled = false;
            stackPopUpFrame.Opacity = 0;
            imgFull1.IsVisible = false;
            imgFull1.IsVisibleInHierarchy = false;
            imgFull1.IsEnabled = false;
            imgFull2.IsVisible = false;
            imgFull2.IsVisibleInHierarchy = false;
            imgFull2.IsEnabled = false;
            imgFull3.IsVisible = false;
            imgFull3.IsVisibleInHierarchy = false;
            imgFull3.IsEnabled = false;
        }
    }
}
